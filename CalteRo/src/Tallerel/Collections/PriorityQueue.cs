using System.Collections;
using System.Collections.Generic;

namespace Tallerel.Collections
{
    /// <summary>
    /// A queue that hands out the smallest item first (by <see cref="Comparer{T}.Default"/>); equal
    /// items leave in the order they came. Enumerates in that order. Not thread-safe.
    /// </summary>
    public class PriorityQueue<T> : IEnumerable<T>
    {
        private readonly List<T> _items = new List<T>();
        private readonly IComparer<T> _comparer = Comparer<T>.Default;

        public int Count => _items.Count;

        public void Enqueue(T item)
        {
            // Insert after every item that is not greater, which keeps equal items in FIFO order.
            int low = 0, high = _items.Count;
            while (low < high)
            {
                int middle = (low + high) / 2;
                if (_comparer.Compare(_items[middle], item) <= 0)
                {
                    low = middle + 1;
                }
                else
                {
                    high = middle;
                }
            }
            _items.Insert(low, item);
        }

        public T Dequeue()
        {
            var item = Peek();
            _items.RemoveAt(0);
            return item;
        }

        public T Peek()
        {
            if (_items.Count == 0)
            {
                throw new System.InvalidOperationException("The queue is empty.");
            }
            return _items[0];
        }

        public void Clear()
        {
            _items.Clear();
        }

        public IEnumerator<T> GetEnumerator()
        {
            return _items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
