/*
 * An ADAL token cache that keeps its serialized V3 state in the process-wide
 * InMemoryTokenCacheStorage, so every cache for the same client id shares tokens. Before each
 * access it reloads the stored blob. After an access that changed state, it writes the blob back
 * under both the client id and the "-V3" key. A static lock serializes these loads and saves
 * across all instances.
 */
using Microsoft.IdentityModel.Clients.ActiveDirectory;
using Tallerel;

namespace CalteRo
{
    public class InMemoryTokenCache : TokenCache
    {
        public string ClientId { get; }

        private static readonly object CacheLock = new object();
        public InMemoryTokenCache(string clientId)
        {
            AfterAccess = AfterAccessNotification;
            ClientId = clientId;
            BeforeAccess = BeforeAccessNotification;
            lock (CacheLock)
            {
                //only interested my V3 cache.
                byte[] cacheData = ReadFromDictionaryIfExists(ClientId + "-V3");
                // Loads any state already stored for this client, so a rebuilt cache keeps earlier
                // tokens.
                DeserializeAdalV3(cacheData);
            }
        }

        public override void Clear()
        {
            base.Clear();
            // Both storage keys are removed, so other instances for this client also find no
            // stored state on their next reload.
            InMemoryTokenCacheStorage.TryRemove(ClientId);
            //only interested my V3 cache.
            InMemoryTokenCacheStorage.TryRemove(ClientId + "-V3");
        }

        private void BeforeAccessNotification(TokenCacheNotificationArgs args)
        {
            lock (CacheLock)
            {
                //only interested my V3 cache.
                byte[] cacheData = ReadFromDictionaryIfExists(ClientId + "-V3");
                DeserializeAdalV3(cacheData);
            }
        }

       void AfterAccessNotification(TokenCacheNotificationArgs args)
        {
            // if the access operation resulted in a cache update
            if (HasStateChanged)
            {
                lock (CacheLock)
                {
                    // This runs only when the access changed the cache, and each save is done
                    // under the shared lock.
                    byte[] cacheData = SerializeAdalV3();
                    WriteToDictionaryIfNotNull(ClientId + "-V3", cacheData);
                    WriteToDictionaryIfNotNull(ClientId, cacheData);
                    // Reset so that later accesses that change nothing do not rewrite storage.
                    HasStateChanged = false;
                }
            }
        }

        private byte[] ReadFromDictionaryIfExists(string key)
        {
            // Returns null for an empty key or a missing entry, so the caller loads no stored
            // state.
            if (string.IsNullOrEmpty(key) || !InMemoryTokenCacheStorage.ContainsKey(key))
            {
                return null;
            }

            return InMemoryTokenCacheStorage.GetValue(key);
        }

        private static void WriteToDictionaryIfNotNull(string key, byte[] blob)
        {
            // A null serialization removes the key instead of storing null.
            if (blob != null)
            {
                InMemoryTokenCacheStorage.AddOrUpdate(key, blob);
            }
            else
            {
                InMemoryTokenCacheStorage.TryRemove(key);
            }
        }
    }
}
