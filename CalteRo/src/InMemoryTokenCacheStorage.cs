/*
 * A process-wide byte-array store backed by a MemoryCache with a random unique name, logging each
 * check, write and read by key. Entries expire one day after their last write. After that, reads
 * return null and ContainsKey returns false.
 */
using System;
using System.Runtime.Caching;
using Tallerel;

namespace CalteRo
{
    public static class InMemoryTokenCacheStorage
    {
        private static readonly MemoryCache _cache = new MemoryCache(Guid.NewGuid().ToString());

        public static void TryRemove(string key)
        {
            _cache.Remove(key);
        }

        public static bool ContainsKey(string key)
        {
            var doesKeyExist = _cache.Contains(key);

            Log.Info(EwsLogEvents.CheckTokenCache, "Checked EWS token cache for client.", new
            {
                clientId = key,
                result = doesKeyExist
            });

            return doesKeyExist;
        }

        public static byte[] AddOrUpdate(string key, byte[] blob)
        {
            Log.Info(EwsLogEvents.AddTokenToCache, "Add EWS token for client to token cache.", new {clientId = key});
            // The absolute expiry is reset on every write, one day from the current local time.
            _cache.Set(key, blob, DateTimeOffset.Now.AddDays(1));
            // Returns the blob as read back from the cache.
            return (byte[])_cache.Get(key);
        }

        public static byte[] GetValue(string key)
        {
            var getVal = (byte[]) _cache.Get(key);

            Log.Info(EwsLogEvents.GetTokenFromCache, "Token retrieved from cache.", new
            {
                clientId = key,
                tokenEmpty = getVal == null || getVal.Length == 0
            });

            return getVal;
        }
    }
}
