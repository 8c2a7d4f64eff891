/*
 * A thread-safe set built on a ConcurrentDictionary whose byte values are ignored, so every
 * operation inherits the dictionary's locking and duplicates are rejected by TryAdd.
 */
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace Tallerel.Collections
{
    /// <summary>
    /// A thread-safe set.
    /// </summary>
    public class ConcurrentHashSet<T> : IEnumerable<T>
    {
        /// <summary>
        /// Only the keys matter; the value 0 is a placeholder.
        /// </summary>
        private readonly ConcurrentDictionary<T, byte> _items = new ConcurrentDictionary<T, byte>();

        public int Count => _items.Count;

        /// <summary>False when the item was already in the set.</summary>
        public bool Add(T item)
        {
            return _items.TryAdd(item, 0);
        }

        public bool Contains(T item)
        {
            return _items.ContainsKey(item);
        }

        public bool Remove(T item)
        {
            return _items.TryRemove(item, out _);
        }

        public IEnumerator<T> GetEnumerator()
        {
            // ConcurrentDictionary.Keys is a point-in-time copy, so enumeration does not see later
            // changes.
            return _items.Keys.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
