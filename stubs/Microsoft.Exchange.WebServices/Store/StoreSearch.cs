// Stand-in Exchange store: FindItems with an equality filter, FindAppointments over a calendar
// view (series expanded), ResolveName over the mailboxes, and ConvertId.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Exchange.WebServices.Data;

namespace Microsoft.Exchange.WebServices.Store
{
    internal static class StoreSearch
    {
        public static FindItemsResults<Item> FindItems(ExchangeService service, FolderId parentFolderId, SearchFilter searchFilter, ViewBase view)
        {
            var mailbox = ExchangeStore.MailboxFor(service, parentFolderId);
            var propertySet = view.PropertySet ?? PropertySet.FirstClassProperties;
            var filter = searchFilter as SearchFilter.IsEqualTo;
            // This stub accepts only an IsEqualTo filter and rejects any other with
            // ErrorInvalidRequest, unlike Exchange, which also evaluates comparison, substring,
            // existence and combined filters.
            if (searchFilter != null && filter == null) throw ExchangeStore.Error(ServiceError.ErrorInvalidRequest, "The stand-in Exchange filters on IsEqualTo only.");
            var matches = new List<StoreEntry>();
            foreach (var entry in mailbox.Entries(ExchangeStore.FolderNameOf(parentFolderId)).Where(e => e.Item != null))
            {
                if (filter != null)
                {
                    var probe = StoreItems.ToItem(service, entry, new PropertySet(BasePropertySet.IdOnly, filter.PropertyDefinition));
                    if (!probe.TryGetProperty(filter.PropertyDefinition, out object value) || !AreEqual(value, filter.Value)) continue;
                }
                matches.Add(entry);
            }
            var paged = view as PagedView;
            var offset = paged?.Offset ?? 0;
            var page = matches.Skip(offset).Take(paged?.PageSize ?? int.MaxValue).ToList();
            var results = new FindItemsResults<Item> { TotalCount = matches.Count, MoreAvailable = offset + page.Count < matches.Count };
            if (results.MoreAvailable) results.NextPageOffset = offset + page.Count;
            foreach (var entry in page) results.Items.Add(StoreItems.ToItem(service, entry, propertySet));
            return results;
        }

        static bool AreEqual(object value, object expected)
        {
            if (value is byte[] bytes)
            {
                var other = expected as byte[] ?? (expected is string s ? Convert.FromBase64String(s) : null);
                return other != null && bytes.SequenceEqual(other);
            }
            return Equals(value, expected) || string.Equals(value?.ToString(), expected?.ToString(), StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Single items and the occurrences and exceptions of series that overlap the view, by start.
        /// </summary>
        public static FindItemsResults<Appointment> FindAppointments(ExchangeService service, FolderId parentFolderId, CalendarView calendarView)
        {
            if (calendarView.EndDate < calendarView.StartDate) throw new ArgumentException("The end date must be after the start date.");
            var mailbox = ExchangeStore.MailboxFor(service, parentFolderId);
            var propertySet = calendarView.PropertySet ?? PropertySet.FirstClassProperties;
            var start = calendarView.StartDate.ToUniversalTime();
            var end = calendarView.EndDate.ToUniversalTime();
            var found = new List<Tuple<DateTime, Func<Appointment>>>();
            foreach (var entry in mailbox.Entries(ExchangeStore.FolderNameOf(parentFolderId)).Where(e => e.Item != null && !e.IsMessage))
            {
                if (entry.Item.Recurrence == null)
                {
                    if (entry.Item.Start.ToUniversalTime() < end && entry.Item.End.ToUniversalTime() > start)
                        found.Add(Tuple.Create(entry.Item.Start.ToUniversalTime(), (Func<Appointment>)(() => (Appointment)StoreItems.ToItem(service, entry, propertySet))));
                    continue;
                }
                foreach (var occurrence in StoreRecurrence.Occurrences(entry).Where(o => !o.IsDeleted && o.Start < end && o.End > start))
                    found.Add(Tuple.Create(occurrence.Start, (Func<Appointment>)(() => StoreItems.ToOccurrence(service, occurrence, propertySet))));
            }
            var ordered = found.OrderBy(f => f.Item1).ToList();
            var page = ordered.Take(calendarView.MaxItemsReturned ?? int.MaxValue).ToList();
            var results = new FindItemsResults<Appointment> { TotalCount = ordered.Count, MoreAvailable = page.Count < ordered.Count };
            foreach (var f in page) results.Items.Add(f.Item2());
            return results;
        }

        /// <summary>
        /// Mailboxes whose address, alias or display name is the name (an "smtp:" prefix allowed).
        /// </summary>
        public static NameResolutionCollection ResolveName(ExchangeService service, string nameToResolve)
        {
            ExchangeStore.Served(service);
            var name = nameToResolve?.Trim() ?? string.Empty;
            if (name.StartsWith("smtp:", StringComparison.OrdinalIgnoreCase)) name = name.Substring(5);
            // This stub matches only an exact address, alias or display name, ignoring case, and
            // never returns contacts; Exchange's ambiguous name resolution also matches partial
            // names and can return contacts.
            var mailboxes = ExchangeStore.Mailboxes().Where(m => m.IsOwner(name) || string.Equals(m.DisplayName, name, StringComparison.OrdinalIgnoreCase));
            return new NameResolutionCollection(mailboxes.Select(m => new NameResolution(
                new EmailAddress(m.DisplayName, m.Address, ExchangeStore.SmtpRoutingType) { MailboxType = MailboxType.Mailbox }, null)));
        }

        /// <summary>
        /// Rewrites the id in the requested format (EntryId base64, HexEntryId hex; others kept).
        /// </summary>
        public static AlternateIdBase ConvertId(ExchangeService service, AlternateIdBase id, IdFormat destinationFormat)
        {
            ExchangeStore.Served(service);
            var alternateId = id as AlternateId ?? throw ExchangeStore.Error(ServiceError.ErrorInvalidRequest, "Only an AlternateId can be converted.");
            byte[] bytes;
            try
            {
                bytes = alternateId.Format == IdFormat.HexEntryId
                    ? Enumerable.Range(0, alternateId.UniqueId.Length / 2).Select(i => Convert.ToByte(alternateId.UniqueId.Substring(2 * i, 2), 16)).ToArray()
                    : alternateId.Format == IdFormat.EntryId ? Convert.FromBase64String(alternateId.UniqueId) : null;
            }
            catch (FormatException)
            {
                throw ExchangeStore.Error(ServiceError.ErrorInvalidRequest, "The id is malformed: " + alternateId.UniqueId);
            }
            // This stub converts only between EntryId and HexEntryId; any other source or
            // destination format keeps the unique id unchanged under the new format. Exchange
            // translates among all its id formats, such as EwsId and StoreId.
            var converted = bytes == null ? alternateId.UniqueId
                : destinationFormat == IdFormat.HexEntryId ? BitConverter.ToString(bytes).Replace("-", string.Empty)
                : destinationFormat == IdFormat.EntryId ? Convert.ToBase64String(bytes) : alternateId.UniqueId;
            return new AlternateId(destinationFormat, converted, alternateId.Mailbox);
        }
    }
}
