// Stand-in for the EWS Managed API: request parameters and results of operations the project
// only forwards (delegates, rules, conversations, eDiscovery, apps, unified groups).
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Microsoft.Exchange.WebServices.Data
{
    public sealed class AttendeeInfo
    {
        public AttendeeInfo() { }
        public AttendeeInfo(string smtpAddress) { SmtpAddress = smtpAddress; }

        public string SmtpAddress { get; set; }
        public bool ExcludeConflicts { get; set; }

        public static implicit operator AttendeeInfo(string smtpAddress) => new AttendeeInfo(smtpAddress);
    }

    public sealed class TimeWindow
    {
        public TimeWindow() { }
        public TimeWindow(DateTime startTime, DateTime endTime) { StartTime = startTime; EndTime = endTime; }

        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
    }

    public sealed class AvailabilityOptions
    {
        public int MergedFreeBusyInterval { get; set; } = 30;
        public FreeBusyViewType RequestedFreeBusyView { get; set; } = FreeBusyViewType.Detailed;
        public TimeWindow DetailedSuggestionsWindow { get; set; }
    }

    public sealed class Conversation : ServiceObject
    {
        public Conversation(ExchangeService service) : base(service) { }
    }

    public sealed class ConversationRequest
    {
        public ConversationRequest() { }
        public ConversationRequest(ConversationId conversationId, string syncState) { ConversationId = conversationId; SyncState = syncState; }

        public ConversationId ConversationId { get; set; }
        public string SyncState { get; set; }
    }

    public sealed class ConversationResponse
    {
        public ConversationId ConversationId { get; internal set; }
        public string SyncState { get; internal set; }
    }

    public sealed class FindConversationResults
    {
        public Collection<Conversation> Conversations { get; } = new Collection<Conversation>();
        public Collection<HighlightTerm> HighlightTerms { get; } = new Collection<HighlightTerm>();
        public int? TotalCount { get; internal set; }
        public int? IndexedOffset { get; internal set; }
    }

    public sealed class DelegateUser
    {
        public DelegateUser() { }
        public DelegateUser(string primarySmtpAddress) { UserId = new UserId(primarySmtpAddress); }

        public UserId UserId { get; set; }
        public bool ReceiveCopiesOfMeetingMessages { get; set; }
        public bool ViewPrivateItems { get; set; }
    }

    public sealed class DelegateInformation
    {
        internal DelegateInformation(IList<DelegateUserResponse> delegateUserResponses, MeetingRequestsDeliveryScope meetingRequestsDeliveryScope)
        {
            DelegateUserResponses = new Collection<DelegateUserResponse>(delegateUserResponses);
            MeetingRequestsDeliveryScope = meetingRequestsDeliveryScope;
        }

        public Collection<DelegateUserResponse> DelegateUserResponses { get; }
        public MeetingRequestsDeliveryScope MeetingRequestsDeliveryScope { get; }
    }

    public sealed class RuleCollection : IEnumerable<Rule>
    {
        private readonly List<Rule> rules = new List<Rule>();

        public bool OutlookRuleBlobExists { get; internal set; }
        public int Count => rules.Count;
        public IEnumerator<Rule> GetEnumerator() => rules.GetEnumerator();
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public sealed class Rule
    {
        public string Id { get; set; }
        public string DisplayName { get; set; }
        public bool IsEnabled { get; set; } = true;
    }

    public abstract class RuleOperation { }

    public sealed class OofSettings
    {
        public string ExternalReply { get; set; }
        public string InternalReply { get; set; }
        public TimeWindow Duration { get; set; }
    }

    public sealed class GetUserPhotoResults
    {
        public byte[] Photo { get; internal set; }
        public string EntityTag { get; internal set; }
        public string ContentType { get; internal set; }
    }

    public sealed class Person
    {
        public string EmailAddress { get; internal set; }
    }

    public sealed class ClientApp
    {
        public System.Xml.XmlDocument Manifest { get; internal set; }
    }

    public sealed class StringList : List<string>
    {
        public StringList() { }
        public StringList(IEnumerable<string> strings) : base(strings) { }
    }

    public sealed class SetClientExtensionAction { }

    public sealed class MailboxQuery
    {
        public MailboxQuery() { }
        public MailboxQuery(string query, MailboxSearchScope[] searchScopes) { Query = query; MailboxSearchScopes = searchScopes; }

        public string Query { get; set; }
        public MailboxSearchScope[] MailboxSearchScopes { get; set; }
    }

    public sealed class MailboxSearchScope
    {
        public MailboxSearchScope() { }
        public MailboxSearchScope(string mailbox, MailboxSearchLocation searchScope) { Mailbox = mailbox; SearchScope = searchScope; }

        public string Mailbox { get; set; }
        public MailboxSearchLocation SearchScope { get; set; }
    }

    public sealed class SearchMailboxesParameters
    {
        public MailboxQuery[] SearchQueries { get; set; }
        public SearchResultType ResultType { get; set; }
    }

    public sealed class SetHoldOnMailboxesParameters
    {
        public string HoldId { get; set; }
        public HoldAction ActionType { get; set; }
        public string Query { get; set; }
        public string[] Mailboxes { get; set; }
    }

    public sealed class GetNonIndexableItemDetailsParameters
    {
        public string[] Mailboxes { get; set; }
        public int? PageSize { get; set; }
    }

    public sealed class GetNonIndexableItemStatisticsParameters
    {
        public string[] Mailboxes { get; set; }
    }

    public sealed class ClientAccessTokenRequest
    {
        public ClientAccessTokenRequest(string id, ClientAccessTokenType tokenType) { Id = id; TokenType = tokenType; }

        public string Id { get; }
        public ClientAccessTokenType TokenType { get; }
    }

    public sealed class Flag
    {
        public DateTime StartDate { get; set; }
        public DateTime DueDate { get; set; }
        public DateTime CompleteDate { get; set; }
    }
}

namespace Microsoft.Exchange.WebServices.Data.Groups
{
    public sealed class UnifiedGroup
    {
        public string SmtpAddress { get; internal set; }
        public string DisplayName { get; internal set; }
    }

    public sealed class UnifiedGroupsSet
    {
        public string DisplayName { get; internal set; }
        public List<UnifiedGroup> Groups { get; } = new List<UnifiedGroup>();
    }

    public sealed class RequestedUnifiedGroupsSet
    {
        public int SortType { get; set; }
        public int FilterType { get; set; }
        public int SortDirection { get; set; }
    }
}
