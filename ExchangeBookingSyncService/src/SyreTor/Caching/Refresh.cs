using System;
using Tallerel;

namespace SyreTor.Caching
{
    /// <summary>
    /// A value loaded by a factory and reloaded on the first read after its interval has passed,
    /// on <see cref="RefreshValue"/>, and on every read while it holds no value (null), so a
    /// value that could not be loaded yet is tried again on the next read.
    /// </summary>
    public class Refresh<T>
    {
        private readonly Func<T> _factory;
        private readonly TimeSpan _refreshInterval;
        private readonly object _syncRoot = new object();
        private T _value;
        private DateTime _loadedAtUtc;

        public Refresh(Func<T> factory, TimeSpan refreshInterval)
        {
            _factory = factory ?? throw new ArgumentNullException(nameof(factory));
            _refreshInterval = refreshInterval;
        }

        public T Value
        {
            get
            {
                lock (_syncRoot)
                {
                    if (_value == null || SystemTime.UtcNow() - _loadedAtUtc >= _refreshInterval)
                    {
                        Load();
                    }
                    return _value;
                }
            }
        }

        /// <summary>Reloads the value now.</summary>
        public void RefreshValue()
        {
            lock (_syncRoot)
            {
                Load();
            }
        }

        private void Load()
        {
            _value = _factory();
            _loadedAtUtc = SystemTime.UtcNow();
        }
    }
}
