// Stand-in Exchange store: SyncFolderItems. The sync state is the snapshot of item ids and
// versions the caller has seen (base64 JSON), so it outlives the process that received it.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Microsoft.Exchange.WebServices.Data;
using Newtonsoft.Json;

namespace Microsoft.Exchange.WebServices.Store
{
    internal static class StoreSync
    {
        public static ChangeCollection<ItemChange> SyncFolderItems(ExchangeService service, FolderId syncFolderId, PropertySet propertySet,
            IEnumerable<ItemId> ignoredItemIds, int maxChangesReturned, int numberOfDays, string syncState)
        {
            if (maxChangesReturned < 1 || maxChangesReturned > 512) throw new ArgumentException("MaxChangesReturned must be between 1 and 512.", nameof(maxChangesReturned));
            var mailbox = ExchangeStore.MailboxFor(service, syncFolderId);
            var seen = Decode(syncState);
            var ignored = new HashSet<string>((ignoredItemIds ?? Enumerable.Empty<ItemId>()).Select(i => i.UniqueId));
            var current = mailbox.Entries(ExchangeStore.FolderNameOf(syncFolderId))
                .Where(e => e.Item != null && InScope(e.Item, numberOfDays)).ToDictionary(e => e.Id);

            // This stub reports only Create, Update and Delete changes, with all creates before
            // updates and all updates before deletes. Exchange also reports ReadFlagChange, while
            // here a read-state change shows up only as an Update when the version differs.
            var pending = current.Values.Where(e => !seen.ContainsKey(e.Id)).Select(e => Tuple.Create(ChangeType.Create, e.Id))
                .Concat(current.Values.Where(e => seen.TryGetValue(e.Id, out var version) && version != e.Version).Select(e => Tuple.Create(ChangeType.Update, e.Id)))
                .Concat(seen.Keys.Where(id => !current.ContainsKey(id)).Select(id => Tuple.Create(ChangeType.Delete, id)))
                .ToList();
            var page = pending.Take(maxChangesReturned).ToList();

            var changes = new List<ItemChange>();
            foreach (var change in page)
            {
                if (change.Item1 == ChangeType.Delete) seen.Remove(change.Item2);
                else seen[change.Item2] = current[change.Item2].Version;
                if (ignored.Contains(change.Item2)) continue;
                var item = change.Item1 == ChangeType.Delete ? null : StoreItems.ToItem(service, current[change.Item2], propertySet);
                changes.Add(new ItemChange(change.Item1, new ItemId(change.Item2), item));
            }
            return new ChangeCollection<ItemChange>(changes, Encode(seen), pending.Count > page.Count);
        }

        /// <summary>
        /// With numberOfDays set, items that ended longer ago are out of the sync; series always count.
        /// </summary>
        static bool InScope(StoredItem item, int numberOfDays)
            => numberOfDays <= 0 || item.Recurrence != null || item.End.ToUniversalTime() >= DateTime.UtcNow.Date.AddDays(-numberOfDays);

        static Dictionary<string, string> Decode(string syncState)
        {
            if (string.IsNullOrEmpty(syncState)) return new Dictionary<string, string>();
            try
            {
                return JsonConvert.DeserializeObject<Dictionary<string, string>>(Encoding.UTF8.GetString(Convert.FromBase64String(syncState)))
                    ?? new Dictionary<string, string>();
            }
            catch (Exception e) when (e is FormatException || e is JsonException)
            {
                throw ExchangeStore.Error(ServiceError.ErrorInvalidSyncStateData, "Synchronization state data is corrupt or otherwise invalid.");
            }
        }

        static string Encode(Dictionary<string, string> seen)
            => Convert.ToBase64String(Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(new SortedDictionary<string, string>(seen, StringComparer.Ordinal))));
    }
}
