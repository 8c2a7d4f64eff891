/*
 * Gives a derived class a full IDictionary from a few primitives. Lookups, Add and pair operations
 * all go through TryGetValue, Remove(key) and the indexer. Keys and Values are built by
 * enumerating the derived class's entries.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Tallerel.Collections
{
    /// <summary>
    /// Base for dictionaries over some other store: a derived class supplies lookup, removal,
    /// enumeration, count, clearing and the indexer's setter; the rest of
    /// <see cref="IDictionary{TKey,TValue}"/> is built on those.
    /// </summary>
    public abstract class DictionaryBase<TKey, TValue> : IDictionary<TKey, TValue>
    {
        protected DictionaryBase()
        {
        }

        public abstract int Count { get; }

        public abstract bool TryGetValue(TKey key, out TValue value);

        public abstract bool Remove(TKey key);

        public abstract void Clear();

        public abstract IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator();

        /// <summary>
        /// The getter turns a failed TryGetValue into KeyNotFoundException.
        /// </summary>
        public virtual TValue this[TKey key]
        {
            get
            {
                if (!TryGetValue(key, out var value))
                {
                    throw new KeyNotFoundException($"The key '{key}' was not found.");
                }
                return value;
            }
            // By default every write fails, including Add; a derived class must override the
            // setter to accept values.
            set => throw new NotSupportedException("This dictionary does not support setting values.");
        }

        public bool IsReadOnly => false;

        /// <summary>
        /// A new list on every call, built by enumerating all entries, so it is a snapshot.
        /// </summary>
        public ICollection<TKey> Keys => this.Select(entry => entry.Key).ToList();

        public ICollection<TValue> Values => this.Select(entry => entry.Value).ToList();

        /// <summary>
        /// Checks for a duplicate first, then stores through the indexer setter.
        /// </summary>
        public void Add(TKey key, TValue value)
        {
            if (ContainsKey(key))
            {
                throw new ArgumentException($"An item with the key '{key}' has already been added.", nameof(key));
            }
            this[key] = value;
        }

        public void Add(KeyValuePair<TKey, TValue> item)
        {
            Add(item.Key, item.Value);
        }

        public bool ContainsKey(TKey key)
        {
            return TryGetValue(key, out _);
        }

        public bool Contains(KeyValuePair<TKey, TValue> item)
        {
            // A pair matches only when the key exists and the value equals by the default
            // comparer.
            return TryGetValue(item.Key, out var value) && EqualityComparer<TValue>.Default.Equals(value, item.Value);
        }

        public bool Remove(KeyValuePair<TKey, TValue> item)
        {
            // Removes only when both key and value match; otherwise it returns false without
            // removing anything.
            return Contains(item) && Remove(item.Key);
        }

        /// <summary>
        /// Writes entries from arrayIndex on, in enumeration order.
        /// </summary>
        public void CopyTo(KeyValuePair<TKey, TValue>[] array, int arrayIndex)
        {
            foreach (var entry in this)
            {
                array[arrayIndex++] = entry;
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
