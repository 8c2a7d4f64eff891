/*
 * Dictionary whose entries live in an ESENT PersistentDictionary in a directory. Each operation
 * opens the store, acts on it and disposes it, so no store stays open between calls. A
 * per-instance lock serializes these open-act-close cycles. Enumeration differs: it hands an open
 * store to an enumerator, which closes it on Dispose.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Microsoft.Isam.Esent.Collections.Generic;
using Tallerel.Collections;

namespace CalteRo
{
    public class AutoFlushingPersistentDictionary<TKey, TValue>
        : DictionaryBase<TKey, TValue>
        where TKey : IComparable<TKey>
    {
        private readonly string _directory;
 
        private readonly object lockObj = new object();

        public AutoFlushingPersistentDictionary(string directory)
            : base()
        {
            _directory = directory;
        }

        /// <summary>
        /// Seeds the store with the given entries, overwriting any key already stored, and closes
        /// it before the constructor returns; an empty sequence leaves the store as it was.
        /// </summary>
        public AutoFlushingPersistentDictionary(string directory, IEnumerable<KeyValuePair<TKey, TValue>> dictionary)
            : this(directory)
        {
            using (var persistentDictionary = new PersistentDictionary<TKey, TValue>(_directory))
            {
                foreach (var entry in dictionary)
                {
                    persistentDictionary[entry.Key] = entry.Value;
                }
            }
        }

        public override void Clear()
        {
            lock (lockObj)
            {
                using (var dictionary = new PersistentDictionary<TKey, TValue>(_directory))
                {
                    dictionary.Clear();
                }
            }
        }

        public override bool Remove(TKey key)
        {
            lock (lockObj)
            {
                using (var dictionary = new PersistentDictionary<TKey, TValue>(_directory))
                {
                    return dictionary.Remove(key);
                }
            }
        }

        public override bool TryGetValue(TKey key, out TValue value)
        {
            lock (lockObj)
            {
                using (var dictionary = new PersistentDictionary<TKey, TValue>(_directory))
                {
                    return dictionary.TryGetValue(key, out value);
                }
            }
        }

        /// <summary>
        /// Count opens the store just to read its size, so it costs as much as any other call.
        /// </summary>
        public override int Count
        {
            get
            {
                lock (lockObj)
                {
                    using (var dictionary = new PersistentDictionary<TKey, TValue>(_directory))
                    {
                        return dictionary.Count;
                    }
                }
            }
        }

        public override IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator()
        {
            lock (lockObj)
            {
                // The store opened here is owned by the returned enumerator and is closed only
                // when that enumerator is disposed; the lock covers just the opening, not the
                // iteration.
                return new PeristentDiciontaryEnumerator<TKey, TValue>(new PersistentDictionary<TKey, TValue>(_directory));
            }
        }

        public override TValue this[TKey key]
        {
            get { return base[key]; }
            set
            {
                lock (lockObj)
                {
                    using (var dictionary = new PersistentDictionary<TKey, TValue>(_directory))
                    {
                        dictionary[key] = value;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Enumerator that forwards to a PersistentDictionary's own enumerator and owns that
    /// dictionary, so disposing it releases both.
    /// </summary>
    class PeristentDiciontaryEnumerator<TKey, TValue> : IEnumerator<KeyValuePair<TKey, TValue>>
        where TKey : IComparable<TKey>
    {
        private readonly IEnumerator<KeyValuePair<TKey, TValue>> _impl;
        private readonly PersistentDictionary<TKey, TValue> _dictionary;

        public PeristentDiciontaryEnumerator(PersistentDictionary<TKey, TValue> dictionary)
        {
            _dictionary = dictionary;
            _impl = _dictionary.GetEnumerator();
        }

        public KeyValuePair<TKey, TValue> Current
        {
            get { return _impl.Current; }
        }

        /// <summary>
        /// The inner enumerator is disposed before the dictionary it reads from.
        /// </summary>
        public void Dispose()
        {
            _impl.Dispose();
            _dictionary.Dispose();
        }

        object IEnumerator.Current
        {
            get { return _impl.Current; }
        }

        public bool MoveNext()
        {
            return _impl.MoveNext();
        }

        public void Reset()
        {
            _impl.Reset();
        }
    }
}
