// Stand-in for ManagedEsent's PersistentDictionary<TKey, TValue>: a sorted dictionary kept as one
// JSON file in its directory, together with the key and value types it was created with.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Microsoft.Isam.Esent.Collections.Generic
{
    public sealed class PersistentDictionary<TKey, TValue> : IDisposable
        where TKey : IComparable<TKey>
    {
        private const string FileName = "PersistentDictionary.json";

        private static readonly string KeyType = typeof(TKey).ToString();
        private static readonly string ValueType = typeof(TValue).ToString();

        private readonly string _path;
        private readonly SortedDictionary<TKey, TValue> _entries = new SortedDictionary<TKey, TValue>();

        /// <summary>
        /// Opens the dictionary in the directory, creating both when missing. A dictionary created
        /// with other key or value types is refused with an ArgumentException.
        /// </summary>
        public PersistentDictionary(string directory)
        {
            Directory.CreateDirectory(directory);
            _path = Path.Combine(directory, FileName);

            if (!File.Exists(_path))
            {
                Save();
                return;
            }

            var stored = JObject.Parse(File.ReadAllText(_path));
            var keyType = (string)stored["KeyType"];
            var valueType = (string)stored["ValueType"];
            if (keyType != KeyType || valueType != ValueType)
            {
                throw new ArgumentException($"Database is of type <{keyType}, {valueType}>, not <{KeyType}, {ValueType}>");
            }

            foreach (var entry in stored["Entries"].ToObject<List<KeyValuePair<TKey, TValue>>>())
            {
                _entries[entry.Key] = entry.Value;
            }
        }

        public int Count => _entries.Count;

        public TValue this[TKey key]
        {
            get { return _entries[key]; }
            set
            {
                _entries[key] = value;
                Save();
            }
        }

        public bool TryGetValue(TKey key, out TValue value)
        {
            return _entries.TryGetValue(key, out value);
        }

        public bool Remove(TKey key)
        {
            if (!_entries.Remove(key))
            {
                return false;
            }

            Save();
            return true;
        }

        public void Clear()
        {
            _entries.Clear();
            Save();
        }

        /// <summary>
        /// Enumerates a snapshot in key order.
        /// </summary>
        public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator()
        {
            return _entries.ToList().GetEnumerator();
        }

        public void Dispose()
        {
        }

        private void Save()
        {
            var stored = new JObject
            {
                ["KeyType"] = KeyType,
                ["ValueType"] = ValueType,
                ["Entries"] = JArray.FromObject(_entries.ToList())
            };
            File.WriteAllText(_path, stored.ToString());
        }
    }
}
