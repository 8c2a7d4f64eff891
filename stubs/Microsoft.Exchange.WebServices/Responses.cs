// Stand-in for the EWS Managed API: service responses, result sets and change collections.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Microsoft.Exchange.WebServices.Data
{
    public class ServiceResponse
    {
        internal ServiceResponse() { }

        internal ServiceResponse(ServiceError errorCode, string errorMessage)
        {
            Result = errorCode == ServiceError.NoError ? ServiceResult.Success : ServiceResult.Error;
            ErrorCode = errorCode;
            ErrorMessage = errorMessage;
        }

        public ServiceResult Result { get; internal set; }
        public ServiceError ErrorCode { get; internal set; }
        public string ErrorMessage { get; internal set; }
        public IDictionary<string, string> ErrorDetails { get; } = new Dictionary<string, string>();
        public Collection<PropertyDefinitionBase> ErrorProperties { get; } = new Collection<PropertyDefinitionBase>();
    }

    public sealed class ServiceResponseCollection<TResponse> : IEnumerable<TResponse> where TResponse : ServiceResponse
    {
        private readonly List<TResponse> responses = new List<TResponse>();

        internal ServiceResponseCollection() { }
        internal ServiceResponseCollection(IEnumerable<TResponse> responses) { this.responses.AddRange(responses); }

        public int Count => responses.Count;
        public TResponse this[int index] => responses[index];

        public ServiceResult OverallResult
            => responses.Any(r => r.Result == ServiceResult.Error) ? ServiceResult.Error
             : responses.Any(r => r.Result == ServiceResult.Warning) ? ServiceResult.Warning : ServiceResult.Success;

        internal void Add(TResponse response) => responses.Add(response);

        public IEnumerator<TResponse> GetEnumerator() => responses.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public sealed class GetItemResponse : ServiceResponse
    {
        internal GetItemResponse(Item item) { Item = item; }
        internal GetItemResponse(ServiceError errorCode, string errorMessage) : base(errorCode, errorMessage) { }

        public Item Item { get; }
    }

    // Reached by reflection: FindPeople's reader returns it, and callers read the non-public Results.
    internal sealed class FindPeopleResponse : ServiceResponse
    {
        internal FindPeopleResponse(FindPeopleResults results) { Results = results; }

        internal FindPeopleResults Results { get; }
    }

    /// <summary>
    /// These response types carry no data here, whereas in the library they expose their results,
    /// for example the folder of GetFolderResponse, the attachment of GetAttachmentResponse and the
    /// returned item of UpdateItemResponse.
    /// </summary>
    public sealed class GetFolderResponse : ServiceResponse { }
    public sealed class ConvertIdResponse : ServiceResponse { }
    public sealed class MoveCopyItemResponse : ServiceResponse { }
    public sealed class UpdateItemResponse : ServiceResponse { }
    public sealed class MarkAsJunkResponse : ServiceResponse { }
    public sealed class ArchiveItemResponse : ServiceResponse { }
    public sealed class GetAttachmentResponse : ServiceResponse { }
    public sealed class GetConversationItemsResponse : ServiceResponse { }
    public sealed class SearchMailboxesResponse : ServiceResponse { }
    public sealed class GetClientAccessTokenResponse : ServiceResponse { }
    public sealed class DelegateUserResponse : ServiceResponse { }
    public sealed class GetDiscoverySearchConfigurationResponse : ServiceResponse { }
    public sealed class GetSearchableMailboxesResponse : ServiceResponse { }
    public sealed class SetHoldOnMailboxesResponse : ServiceResponse { }
    public sealed class GetHoldOnMailboxesResponse : ServiceResponse { }
    public sealed class GetNonIndexableItemDetailsResponse : ServiceResponse { }
    public sealed class GetNonIndexableItemStatisticsResponse : ServiceResponse { }
    public sealed class GetUserRetentionPolicyTagsResponse : ServiceResponse { }
    public sealed class GetClientExtensionResponse : ServiceResponse { }
    public sealed class GetOMEConfigurationResponse : ServiceResponse { }

    public sealed class FindItemsResults<TItem> : IEnumerable<TItem> where TItem : Item
    {
        internal FindItemsResults() { }

        public int TotalCount { get; internal set; }
        public int? NextPageOffset { get; internal set; }
        public bool MoreAvailable { get; internal set; }
        public Collection<TItem> Items { get; } = new Collection<TItem>();
        public Collection<HighlightTerm> HighlightTerms { get; } = new Collection<HighlightTerm>();

        public IEnumerator<TItem> GetEnumerator() => Items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public sealed class GroupedFindItemsResults<TItem> : IEnumerable<ItemGroup<TItem>> where TItem : Item
    {
        internal GroupedFindItemsResults() { }

        public int TotalCount { get; internal set; }
        public int? NextPageOffset { get; internal set; }
        public bool MoreAvailable { get; internal set; }
        public Collection<ItemGroup<TItem>> ItemGroups { get; } = new Collection<ItemGroup<TItem>>();

        public IEnumerator<ItemGroup<TItem>> GetEnumerator() => ItemGroups.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public sealed class ItemGroup<TItem> where TItem : Item
    {
        internal ItemGroup(string groupIndex, IList<TItem> items)
        {
            GroupIndex = groupIndex;
            Items = new Collection<TItem>(items);
        }

        public string GroupIndex { get; }
        public Collection<TItem> Items { get; }
    }

    /// <summary>
    /// HighlightTerm is empty here, while the library's class exposes the term's scope and value.
    /// </summary>
    public sealed class HighlightTerm { }

    public sealed class FindFoldersResults : IEnumerable<Folder>
    {
        internal FindFoldersResults() { }

        public int TotalCount { get; internal set; }
        public int? NextPageOffset { get; internal set; }
        public bool MoreAvailable { get; internal set; }
        public Collection<Folder> Folders { get; } = new Collection<Folder>();

        public IEnumerator<Folder> GetEnumerator() => Folders.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public sealed class FindPeopleResults : IEnumerable<Persona>
    {
        internal FindPeopleResults() { }

        public int TotalCount { get; internal set; }
        public Collection<Persona> Personas { get; } = new Collection<Persona>();

        public IEnumerator<Persona> GetEnumerator() => Personas.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public sealed class NameResolution
    {
        internal NameResolution(EmailAddress mailbox, Contact contact)
        {
            Mailbox = mailbox;
            Contact = contact;
        }

        public EmailAddress Mailbox { get; }
        public Contact Contact { get; }
    }

    /// <summary>
    /// Only Count, the indexer and enumeration exist here, while the library's collection also
    /// reports whether it includes all resolutions.
    /// </summary>
    public sealed class NameResolutionCollection : IEnumerable<NameResolution>
    {
        private readonly List<NameResolution> items = new List<NameResolution>();

        internal NameResolutionCollection(IEnumerable<NameResolution> items) { this.items.AddRange(items); }

        public int Count => items.Count;
        public NameResolution this[int index] => items[index];
        public IEnumerator<NameResolution> GetEnumerator() => items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public sealed class ExpandGroupResults : IEnumerable<EmailAddress>
    {
        internal ExpandGroupResults() { }

        public Collection<EmailAddress> Members { get; } = new Collection<EmailAddress>();

        public IEnumerator<EmailAddress> GetEnumerator() => Members.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public abstract class Change
    {
        internal Change(ChangeType changeType) { ChangeType = changeType; }

        public ChangeType ChangeType { get; }
    }

    public sealed class ItemChange : Change
    {
        internal ItemChange(ChangeType changeType, ItemId itemId, Item item) : base(changeType)
        {
            ItemId = itemId;
            Item = item;
        }

        public ItemId ItemId { get; }
        public Item Item { get; }
    }

    public sealed class FolderChange : Change
    {
        internal FolderChange(ChangeType changeType, FolderId folderId, Folder folder) : base(changeType)
        {
            FolderId = folderId;
            Folder = folder;
        }

        public FolderId FolderId { get; }
        public Folder Folder { get; }
    }

    public sealed class ChangeCollection<TChange> : IEnumerable<TChange> where TChange : Change
    {
        private readonly List<TChange> changes = new List<TChange>();

        internal ChangeCollection(IEnumerable<TChange> changes, string syncState, bool moreChangesAvailable)
        {
            this.changes.AddRange(changes);
            SyncState = syncState;
            MoreChangesAvailable = moreChangesAvailable;
        }

        public int Count => changes.Count;
        public TChange this[int index] => changes[index];
        public string SyncState { get; }
        public bool MoreChangesAvailable { get; }

        public IEnumerator<TChange> GetEnumerator() => changes.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public sealed class GetUserAvailabilityResults
    {
        internal GetUserAvailabilityResults() { }

        public ServiceResponseCollection<AttendeeAvailability> AttendeesAvailability { get; } = new ServiceResponseCollection<AttendeeAvailability>();
        public Collection<Suggestion> Suggestions { get; } = new Collection<Suggestion>();
    }

    /// <summary>
    /// Suggestion, CalendarEventDetails and WorkingHours have no members here, whereas in the
    /// library they carry data such as suggested dates and times, an event's subject and location,
    /// and a time zone with working days and hours.
    /// </summary>
    public sealed class Suggestion { }

    public sealed class AttendeeAvailability : ServiceResponse
    {
        internal AttendeeAvailability() { }

        public Collection<CalendarEvent> CalendarEvents { get; } = new Collection<CalendarEvent>();
        public Collection<LegacyFreeBusyStatus> MergedFreeBusyStatus { get; } = new Collection<LegacyFreeBusyStatus>();
        public FreeBusyViewType ViewType { get; internal set; }
        public WorkingHours WorkingHours { get; internal set; }
    }

    public sealed class CalendarEvent
    {
        internal CalendarEvent() { }

        public DateTime StartTime { get; internal set; }
        public DateTime EndTime { get; internal set; }
        public LegacyFreeBusyStatus FreeBusyStatus { get; internal set; }
        public CalendarEventDetails Details { get; internal set; }
    }

    public sealed class CalendarEventDetails { }

    public sealed class WorkingHours { }
}
