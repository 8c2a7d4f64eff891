// Stand-in for the EWS Managed API: the service objects, their configuration and credentials.
// Operations that would talk to Exchange funnel into NotServed, which the stand-in Exchange
// store replaces operation by operation.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Net;
using System.Xml;
using Microsoft.Exchange.WebServices.Autodiscover;

namespace Microsoft.Exchange.WebServices.Data
{
    /// <summary>
    /// Imitates the EWS Managed API service objects. ExchangeService keeps client settings as plain
    /// properties that send nothing anywhere. Each operation ends in one of two places: NotServed,
    /// which throws ServiceRequestException, or a Store method wrapped in Store.StoreTrace.Call. A
    /// WellKnownFolderName overload or a shorter SyncFolderItems overload reaches that point by
    /// calling another overload.
    /// </summary>
    public delegate void CustomXmlSerializationDelegate(XmlWriter writer);

    public delegate void ResponseHeadersCapturedHandler(WebHeaderCollection responseHeaders);

    public interface ITraceListener
    {
        void Trace(string traceType, string traceMessage);
    }

    public interface IFileAttachmentContentHandler
    {
        Stream GetOutputStream(string attachmentId);
    }

    public abstract class ExchangeCredentials
    {
        public static implicit operator ExchangeCredentials(NetworkCredential credentials) => new WebCredentials(credentials);
    }

    public sealed class WebCredentials : ExchangeCredentials
    {
        /// <summary>
        /// Leaves Credentials null, whereas the parameterless WebCredentials of the EWS Managed API
        /// uses CredentialCache.DefaultCredentials.
        /// </summary>
        public WebCredentials() { }
        public WebCredentials(ICredentials credentials) { Credentials = credentials; }
        public WebCredentials(string username, string password) : this(new NetworkCredential(username, password)) { }
        public WebCredentials(string username, string password, string domain) : this(new NetworkCredential(username, password, domain)) { }

        public ICredentials Credentials { get; }
    }

    public sealed class OAuthCredentials : ExchangeCredentials
    {
        // Read by name through reflection: the whole Authorization header value, "Bearer <token>".
        private readonly string token;

        /// <summary>
        /// Any token not already starting with "Bearer " gets that prefix, so "Basic abc" becomes
        /// "Bearer Basic abc". The EWS Managed API rejects, with an ArgumentException, a token
        /// whose first word is a scheme other than Bearer.
        /// </summary>
        public OAuthCredentials(string token)
        {
            if (string.IsNullOrEmpty(token)) throw new ArgumentNullException(nameof(token));
            this.token = token.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase) ? token : "Bearer " + token;
        }
    }

    public sealed class ExchangeServerInfo
    {
        internal ExchangeServerInfo(int majorVersion, int minorVersion, int majorBuildNumber, int minorBuildNumber, string versionString)
        {
            MajorVersion = majorVersion;
            MinorVersion = minorVersion;
            MajorBuildNumber = majorBuildNumber;
            MinorBuildNumber = minorBuildNumber;
            VersionString = versionString;
        }

        public int MajorVersion { get; }
        public int MinorVersion { get; }
        public int MajorBuildNumber { get; }
        public int MinorBuildNumber { get; }
        public string VersionString { get; }

        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "{0:d}.{1:d2}.{2:d4}.{3:d3}", MajorVersion, MinorVersion, MajorBuildNumber, MinorBuildNumber);
    }

    public sealed class ManagementRoles
    {
        public ManagementRoles() { }
        public ManagementRoles(IEnumerable<string> userRoles, IEnumerable<string> applicationRoles)
        {
            UserRoles = new List<string>(userRoles ?? new string[0]);
            ApplicationRoles = new List<string>(applicationRoles ?? new string[0]);
        }

        public IList<string> UserRoles { get; } = new List<string>();
        public IList<string> ApplicationRoles { get; } = new List<string>();
    }

    public sealed class UnifiedMessaging
    {
        internal UnifiedMessaging(ExchangeService service) { Service = service; }

        internal ExchangeService Service { get; }
    }

    public abstract class ExchangeServiceBase
    {
        internal ExchangeServiceBase(ExchangeVersion requestedServerVersion, TimeZoneInfo timeZone)
        {
            RequestedServerVersion = requestedServerVersion;
            TimeZone = timeZone ?? TimeZoneInfo.Local;
        }

        /// <summary>
        /// Neither event is ever raised in this stub, and C# lets only this class invoke them. The
        /// EWS Managed API raises OnSerializeCustomSoapHeaders while writing each SOAP request and
        /// OnResponseHeadersCaptured when a response's headers arrive.
        /// </summary>
        public event CustomXmlSerializationDelegate OnSerializeCustomSoapHeaders;
        public event ResponseHeadersCapturedHandler OnResponseHeadersCaptured;

        public ExchangeVersion RequestedServerVersion { get; }
        public TimeZoneInfo TimeZone { get; }
        public ExchangeServerInfo ServerInfo { get; internal set; }
        public ExchangeCredentials Credentials { get; set; }
        public bool UseDefaultCredentials { get; set; }
        public int Timeout { get; set; } = 100000;
        public bool TraceEnabled { get; set; }
        public TraceFlags TraceFlags { get; set; } = TraceFlags.All;
        public ITraceListener TraceListener { get; set; }
        public bool TraceEnablePrettyPrinting { get; set; } = true;
        public bool PreAuthenticate { get; set; }
        public bool AcceptGzipEncoding { get; set; } = true;
        public bool KeepAlive { get; set; } = true;
        public string UserAgent { get; set; } = "ExchangeServicesClient";
        public IWebProxy WebProxy { get; set; }
        public CookieContainer CookieContainer { get; set; } = new CookieContainer();
        public string ConnectionGroupName { get; set; }
        public string ClientRequestId { get; set; }
        public bool ReturnClientRequestId { get; set; }
        public bool SendClientLatencies { get; set; } = true;
        public IDictionary<string, string> HttpHeaders { get; } = new Dictionary<string, string>();
        public IDictionary<string, string> HttpResponseHeaders { get; } = new Dictionary<string, string>();

        internal ServiceRequestException NotServedException(string operation)
            => new ServiceRequestException("The stand-in Exchange does not serve " + operation + " yet");
    }

    public sealed class ExchangeService : ExchangeServiceBase
    {
        public ExchangeService() : this(ExchangeVersion.Exchange2016, TimeZoneInfo.Local) { }
        public ExchangeService(ExchangeVersion requestedServerVersion) : this(requestedServerVersion, TimeZoneInfo.Local) { }
        public ExchangeService(TimeZoneInfo timeZone) : this(ExchangeVersion.Exchange2016, timeZone) { }
        public ExchangeService(ExchangeVersion requestedServerVersion, TimeZoneInfo timeZone) : base(requestedServerVersion, timeZone)
        {
            UnifiedMessaging = new UnifiedMessaging(this);
        }

        public Uri Url { get; set; }
        public ImpersonatedUserId ImpersonatedUserId { get; set; }
        public ManagementRoles ManagementRoles { get; set; }
        public CultureInfo PreferredCulture { get; set; }
        public DateTimePrecision DateTimePrecision { get; set; }
        public bool EnableScpLookup { get; set; } = true;
        public IFileAttachmentContentHandler FileAttachmentContentHandler { get; set; }
        public UnifiedMessaging UnifiedMessaging { get; }

        /// <summary>
        /// Both overloads throw the ServiceRequestException built by NotServedException instead of
        /// sending a request. The generic one lets an expression-bodied member of any return type
        /// end in the throw, because its T is never produced.
        /// </summary>
        internal void NotServed(string operation) => throw NotServedException(operation);
        internal T NotServed<T>(string operation) => throw NotServedException(operation);

        public Collection<DelegateUserResponse> AddDelegates(Mailbox mailbox, MeetingRequestsDeliveryScope? meetingRequestsDeliveryScope, IEnumerable<DelegateUser> delegateUsers) => NotServed<Collection<DelegateUserResponse>>("AddDelegates");
        public Collection<DelegateUserResponse> AddDelegates(Mailbox mailbox, MeetingRequestsDeliveryScope? meetingRequestsDeliveryScope, params DelegateUser[] delegateUsers) => NotServed<Collection<DelegateUserResponse>>("AddDelegates");
        /// <summary>
        /// Throws instead of running Autodiscover, so Url keeps whatever the caller set. In the EWS
        /// Managed API this call looks up and sets Url from the e-mail address.
        /// </summary>
        public void AutodiscoverUrl(string emailAddress) => NotServed("AutodiscoverUrl");
        public void AutodiscoverUrl(string emailAddress, AutodiscoverRedirectionUrlValidationCallback validateRedirectionUrlCallback) => NotServed("AutodiscoverUrl");
        /// <summary>
        /// Served by the in-process store, not by a GetItem request to a server.
        /// Store.StoreTrace.Call gets the service, an operation name and the arguments as an
        /// anonymous object, plus a callback that produces the result.
        /// </summary>
        public ServiceResponseCollection<GetItemResponse> BindToItems(IEnumerable<ItemId> itemIds, PropertySet propertySet) => Store.StoreTrace.Call(this, "GetItem", new { ItemIds = itemIds, PropertySet = propertySet }, () => Store.StoreItems.BindToItems(this, itemIds, propertySet));
        public AlternateIdBase ConvertId(AlternateIdBase id, IdFormat destinationFormat) => Store.StoreTrace.Call(this, "ConvertId", new { SourceId = id, DestinationFormat = destinationFormat }, () => Store.StoreSearch.ConvertId(this, id, destinationFormat));
        public ServiceResponseCollection<ConvertIdResponse> ConvertIds(IEnumerable<AlternateIdBase> ids, IdFormat destinationFormat) => NotServed<ServiceResponseCollection<ConvertIdResponse>>("ConvertIds");
        public ServiceResponseCollection<MoveCopyItemResponse> CopyItems(IEnumerable<ItemId> itemIds, FolderId destinationFolderId) => NotServed<ServiceResponseCollection<MoveCopyItemResponse>>("CopyItems");
        public ServiceResponseCollection<MoveCopyItemResponse> CopyItems(IEnumerable<ItemId> itemIds, FolderId destinationFolderId, bool returnNewItemIds) => NotServed<ServiceResponseCollection<MoveCopyItemResponse>>("CopyItems");
        public ServiceResponseCollection<ServiceResponse> CopyItemsInConversations(IEnumerable<KeyValuePair<ConversationId, DateTime?>> idLastSyncTimePairs, FolderId contextFolderId, FolderId destinationFolderId) => NotServed<ServiceResponseCollection<ServiceResponse>>("CopyItemsInConversations");
        public ServiceResponseCollection<ServiceResponse> CreateItems(IEnumerable<Item> items, FolderId parentFolderId, MessageDisposition? messageDisposition, SendInvitationsMode? sendInvitationsMode) => NotServed<ServiceResponseCollection<ServiceResponse>>("CreateItems");
        public ServiceResponseCollection<ServiceResponse> DeleteItems(IEnumerable<ItemId> itemIds, DeleteMode deleteMode, SendCancellationsMode? sendCancellationsMode, AffectedTaskOccurrence? affectedTaskOccurrences) => NotServed<ServiceResponseCollection<ServiceResponse>>("DeleteItems");
        public ServiceResponseCollection<ServiceResponse> DeleteItems(IEnumerable<ItemId> itemIds, DeleteMode deleteMode, SendCancellationsMode? sendCancellationsMode, AffectedTaskOccurrence? affectedTaskOccurrences, bool suppressReadReceipt) => NotServed<ServiceResponseCollection<ServiceResponse>>("DeleteItems");
        public ServiceResponseCollection<ServiceResponse> DeleteItemsInConversations(IEnumerable<KeyValuePair<ConversationId, DateTime?>> idLastSyncTimePairs, FolderId contextFolderId, DeleteMode deleteMode) => NotServed<ServiceResponseCollection<ServiceResponse>>("DeleteItemsInConversations");
        public ServiceResponseCollection<MarkAsJunkResponse> MarkAsJunk(IEnumerable<ItemId> itemIds, bool isJunk, bool moveItem) => NotServed<ServiceResponseCollection<MarkAsJunkResponse>>("MarkAsJunk");
        public ServiceResponseCollection<ServiceResponse> DisableAlwaysCategorizeItemsInConversations(IEnumerable<ConversationId> conversationId, bool processSynchronously) => NotServed<ServiceResponseCollection<ServiceResponse>>("DisableAlwaysCategorizeItemsInConversations");
        public ServiceResponseCollection<ServiceResponse> DisableAlwaysDeleteItemsInConversations(IEnumerable<ConversationId> conversationId, bool processSynchronously) => NotServed<ServiceResponseCollection<ServiceResponse>>("DisableAlwaysDeleteItemsInConversations");
        public ServiceResponseCollection<ServiceResponse> DisableAlwaysMoveItemsInConversations(IEnumerable<ConversationId> conversationIds, bool processSynchronously) => NotServed<ServiceResponseCollection<ServiceResponse>>("DisableAlwaysMoveItemsInConversations");
        public ServiceResponseCollection<ServiceResponse> EnableAlwaysCategorizeItemsInConversations(IEnumerable<ConversationId> conversationId, IEnumerable<string> categories, bool processSynchronously) => NotServed<ServiceResponseCollection<ServiceResponse>>("EnableAlwaysCategorizeItemsInConversations");
        public ServiceResponseCollection<ServiceResponse> EnableAlwaysDeleteItemsInConversations(IEnumerable<ConversationId> conversationId, bool processSynchronously) => NotServed<ServiceResponseCollection<ServiceResponse>>("EnableAlwaysDeleteItemsInConversations");
        public ServiceResponseCollection<ServiceResponse> EnableAlwaysMoveItemsInConversations(IEnumerable<ConversationId> conversationId, FolderId destinationFolderId, bool processSynchronously) => NotServed<ServiceResponseCollection<ServiceResponse>>("EnableAlwaysMoveItemsInConversations");
        public ExpandGroupResults ExpandGroup(EmailAddress emailAddress) => NotServed<ExpandGroupResults>("ExpandGroup");
        public ExpandGroupResults ExpandGroup(ItemId groupId) => NotServed<ExpandGroupResults>("ExpandGroup");
        public ExpandGroupResults ExpandGroup(string smtpAddress) => NotServed<ExpandGroupResults>("ExpandGroup");
        public ExpandGroupResults ExpandGroup(string address, string routingType) => NotServed<ExpandGroupResults>("ExpandGroup");
        public FindItemsResults<Appointment> FindAppointments(FolderId parentFolderId, CalendarView calendarView) => Store.StoreTrace.Call(this, "FindItem", new { ParentFolderId = parentFolderId, CalendarView = calendarView }, () => Store.StoreSearch.FindAppointments(this, parentFolderId, calendarView));
        public FindItemsResults<Appointment> FindAppointments(WellKnownFolderName parentFolderName, CalendarView calendarView) => FindAppointments(new FolderId(parentFolderName), calendarView);
        public FindFoldersResults FindFolders(FolderId parentFolderId, FolderView view) => NotServed<FindFoldersResults>("FindFolders");
        public FindFoldersResults FindFolders(WellKnownFolderName parentFolderName, FolderView view) => NotServed<FindFoldersResults>("FindFolders");
        public FindFoldersResults FindFolders(FolderId parentFolderId, SearchFilter searchFilter, FolderView view) => NotServed<FindFoldersResults>("FindFolders");
        public FindFoldersResults FindFolders(WellKnownFolderName parentFolderName, SearchFilter searchFilter, FolderView view) => NotServed<FindFoldersResults>("FindFolders");
        public ServiceResponseCollection<ArchiveItemResponse> ArchiveItems(IEnumerable<ItemId> itemIds, FolderId sourceFolderId) => NotServed<ServiceResponseCollection<ArchiveItemResponse>>("ArchiveItems");
        public FindItemsResults<Item> FindItems(FolderId parentFolderId, string queryString, bool returnHighlightTerms, ViewBase view) => NotServed<FindItemsResults<Item>>("FindItems");
        public GroupedFindItemsResults<Item> FindItems(FolderId parentFolderId, string queryString, bool returnHighlightTerms, ViewBase view, Grouping groupBy) => NotServed<GroupedFindItemsResults<Item>>("FindItems");
        public FindItemsResults<Item> FindItems(FolderId parentFolderId, ViewBase view) => NotServed<FindItemsResults<Item>>("FindItems");
        public FindItemsResults<Item> FindItems(WellKnownFolderName parentFolderName, ViewBase view) => NotServed<FindItemsResults<Item>>("FindItems");
        public GroupedFindItemsResults<Item> FindItems(FolderId parentFolderId, ViewBase view, Grouping groupBy) => NotServed<GroupedFindItemsResults<Item>>("FindItems");
        public FindItemsResults<Item> FindItems(FolderId parentFolderId, SearchFilter searchFilter, ViewBase view) => Store.StoreTrace.Call(this, "FindItem", new { ParentFolderId = parentFolderId, SearchFilter = searchFilter, View = view }, () => Store.StoreSearch.FindItems(this, parentFolderId, searchFilter, view));
        public FindItemsResults<Item> FindItems(FolderId parentFolderId, string queryString, ViewBase view) => NotServed<FindItemsResults<Item>>("FindItems");
        public FindItemsResults<Item> FindItems(WellKnownFolderName parentFolderName, SearchFilter searchFilter, ViewBase view) => FindItems(new FolderId(parentFolderName), searchFilter, view);
        public FindItemsResults<Item> FindItems(WellKnownFolderName parentFolderName, string queryString, ViewBase view) => NotServed<FindItemsResults<Item>>("FindItems");
        public GroupedFindItemsResults<Item> FindItems(FolderId parentFolderId, SearchFilter searchFilter, ViewBase view, Grouping groupBy) => NotServed<GroupedFindItemsResults<Item>>("FindItems");
        public GroupedFindItemsResults<Item> FindItems(FolderId parentFolderId, string queryString, ViewBase view, Grouping groupBy) => NotServed<GroupedFindItemsResults<Item>>("FindItems");
        public GroupedFindItemsResults<Item> FindItems(WellKnownFolderName parentFolderName, SearchFilter searchFilter, ViewBase view, Grouping groupBy) => NotServed<GroupedFindItemsResults<Item>>("FindItems");
        public GroupedFindItemsResults<Item> FindItems(WellKnownFolderName parentFolderName, string queryString, ViewBase view, Grouping groupBy) => NotServed<GroupedFindItemsResults<Item>>("FindItems");
        public DelegateInformation GetDelegates(Mailbox mailbox, bool includePermissions, IEnumerable<UserId> userIds) => NotServed<DelegateInformation>("GetDelegates");
        public DelegateInformation GetDelegates(Mailbox mailbox, bool includePermissions, params UserId[] userIds) => NotServed<DelegateInformation>("GetDelegates");
        public RuleCollection GetInboxRules() => NotServed<RuleCollection>("GetInboxRules");
        public RuleCollection GetInboxRules(string mailboxSmtpAddress) => NotServed<RuleCollection>("GetInboxRules");
        public EmailAddressCollection GetRoomLists() => NotServed<EmailAddressCollection>("GetRoomLists");
        public Collection<EmailAddress> GetRooms(EmailAddress emailAddress) => NotServed<Collection<EmailAddress>>("GetRooms");
        public ICollection<Conversation> FindConversation(ViewBase view, FolderId folderId) => NotServed<ICollection<Conversation>>("FindConversation");
        public ICollection<Conversation> FindConversation(ViewBase view, FolderId folderId, string queryString) => NotServed<ICollection<Conversation>>("FindConversation");
        public FindConversationResults FindConversation(ViewBase view, FolderId folderId, string queryString, bool returnHighlightTerms) => NotServed<FindConversationResults>("FindConversation");
        public FindConversationResults FindConversation(ViewBase view, FolderId folderId, string queryString, bool returnHighlightTerms, MailboxSearchLocation? mailboxScope) => NotServed<FindConversationResults>("FindConversation");
        public ServiceResponseCollection<GetConversationItemsResponse> GetConversationItems(IEnumerable<ConversationRequest> conversations, PropertySet propertySet, IEnumerable<FolderId> foldersToIgnore, ConversationSortOrder? sortOrder) => NotServed<ServiceResponseCollection<GetConversationItemsResponse>>("GetConversationItems");
        public ConversationResponse GetConversationItems(ConversationId conversationId, PropertySet propertySet, string syncState, IEnumerable<FolderId> foldersToIgnore, ConversationSortOrder? sortOrder) => NotServed<ConversationResponse>("GetConversationItems");
        public ServiceResponseCollection<GetConversationItemsResponse> GetConversationItems(IEnumerable<ConversationRequest> conversations, PropertySet propertySet, IEnumerable<FolderId> foldersToIgnore, ConversationSortOrder? sortOrder, MailboxSearchLocation? mailboxScope) => NotServed<ServiceResponseCollection<GetConversationItemsResponse>>("GetConversationItems");
        /// <summary>
        /// Only this three-argument overload reaches the store, and the overload taking
        /// AvailabilityOptions throws. In the EWS Managed API this overload passes default
        /// AvailabilityOptions to the four-argument one.
        /// </summary>
        public GetUserAvailabilityResults GetUserAvailability(IEnumerable<AttendeeInfo> attendees, TimeWindow timeWindow, AvailabilityData requestedData) => Store.StoreTrace.Call(this, "GetUserAvailability", new { MailboxDataArray = attendees, TimeWindow = timeWindow, RequestedData = requestedData }, () => Store.StoreAvailability.GetUserAvailability(this, attendees, timeWindow, requestedData));
        public GetUserAvailabilityResults GetUserAvailability(IEnumerable<AttendeeInfo> attendees, TimeWindow timeWindow, AvailabilityData requestedData, AvailabilityOptions options) => NotServed<GetUserAvailabilityResults>("GetUserAvailability");
        public OofSettings GetUserOofSettings(string smtpAddress) => NotServed<OofSettings>("GetUserOofSettings");
        public ServiceResponseCollection<ServiceResponse> LoadPropertiesForItems(IEnumerable<Item> items, PropertySet propertySet) => NotServed<ServiceResponseCollection<ServiceResponse>>("LoadPropertiesForItems");
        public ServiceResponseCollection<MoveCopyItemResponse> MoveItems(IEnumerable<ItemId> itemIds, FolderId destinationFolderId) => NotServed<ServiceResponseCollection<MoveCopyItemResponse>>("MoveItems");
        public ServiceResponseCollection<MoveCopyItemResponse> MoveItems(IEnumerable<ItemId> itemIds, FolderId destinationFolderId, bool returnNewItemIds) => NotServed<ServiceResponseCollection<MoveCopyItemResponse>>("MoveItems");
        public ServiceResponseCollection<ServiceResponse> MoveItemsInConversations(IEnumerable<KeyValuePair<ConversationId, DateTime?>> idLastSyncTimePairs, FolderId contextFolderId, FolderId destinationFolderId) => NotServed<ServiceResponseCollection<ServiceResponse>>("MoveItemsInConversations");
        public Collection<DelegateUserResponse> RemoveDelegates(Mailbox mailbox, IEnumerable<UserId> userIds) => NotServed<Collection<DelegateUserResponse>>("RemoveDelegates");
        public Collection<DelegateUserResponse> RemoveDelegates(Mailbox mailbox, params UserId[] userIds) => NotServed<Collection<DelegateUserResponse>>("RemoveDelegates");
        public NameResolutionCollection ResolveName(string nameToResolve) => Store.StoreTrace.Call(this, "ResolveNames", new { UnresolvedEntry = nameToResolve }, () => Store.StoreSearch.ResolveName(this, nameToResolve));
        /// <summary>
        /// searchScope and returnContactDetails go only into the object handed to
        /// Store.StoreTrace.Call. Store.StoreSearch.ResolveName receives just the name, so this
        /// overload resolves exactly like the one-argument overload. In the EWS Managed API,
        /// searchScope limits where names are looked up and returnContactDetails asks for contact
        /// data.
        /// </summary>
        public NameResolutionCollection ResolveName(string nameToResolve, ResolveNameSearchLocation searchScope, bool returnContactDetails) => Store.StoreTrace.Call(this, "ResolveNames", new { UnresolvedEntry = nameToResolve, SearchScope = searchScope, ReturnFullContactData = returnContactDetails }, () => Store.StoreSearch.ResolveName(this, nameToResolve));
        public NameResolutionCollection ResolveName(string nameToResolve, IEnumerable<FolderId> parentFolderIds, ResolveNameSearchLocation searchScope, bool returnContactDetails) => NotServed<NameResolutionCollection>("ResolveName");
        public NameResolutionCollection ResolveName(string nameToResolve, IEnumerable<FolderId> parentFolderIds, ResolveNameSearchLocation searchScope, bool returnContactDetails, PropertySet contactDataPropertySet) => NotServed<NameResolutionCollection>("ResolveName");
        public NameResolutionCollection ResolveName(string nameToResolve, ResolveNameSearchLocation searchScope, bool returnContactDetails, PropertySet contactDataPropertySet) => NotServed<NameResolutionCollection>("ResolveName");
        public ServiceResponseCollection<ServiceResponse> SetReadStateForItemsInConversations(IEnumerable<KeyValuePair<ConversationId, DateTime?>> idLastSyncTimePairs, FolderId contextFolderId, bool isRead) => NotServed<ServiceResponseCollection<ServiceResponse>>("SetReadStateForItemsInConversations");
        public ServiceResponseCollection<ServiceResponse> SetReadStateForItemsInConversations(IEnumerable<KeyValuePair<ConversationId, DateTime?>> idLastSyncTimePairs, FolderId contextFolderId, bool isRead, bool suppressReadReceipts) => NotServed<ServiceResponseCollection<ServiceResponse>>("SetReadStateForItemsInConversations");
        public ServiceResponseCollection<ServiceResponse> SetRetentionPolicyForItemsInConversations(IEnumerable<KeyValuePair<ConversationId, DateTime?>> idLastSyncTimePairs, FolderId contextFolderId, RetentionType retentionPolicyType, Guid? retentionPolicyTagId) => NotServed<ServiceResponseCollection<ServiceResponse>>("SetRetentionPolicyForItemsInConversations");
        public ServiceResponseCollection<ServiceResponse> SetFlagStatusForItemsInConversations(IEnumerable<KeyValuePair<ConversationId, DateTime?>> idLastSyncTimePairs, FolderId contextFolderId, Flag flagStatus) => NotServed<ServiceResponseCollection<ServiceResponse>>("SetFlagStatusForItemsInConversations");
        public void SetUserOofSettings(string smtpAddress, OofSettings oofSettings) => NotServed("SetUserOofSettings");
        public DateTime? GetPasswordExpirationDate(string mailboxSmtpAddress) => NotServed<DateTime?>("GetPasswordExpirationDate");
        public PullSubscription SubscribeToPullNotifications(IEnumerable<FolderId> folderIds, int timeout, string watermark, params EventType[] eventTypes) => NotServed<PullSubscription>("SubscribeToPullNotifications");
        public IAsyncResult BeginSubscribeToPullNotifications(AsyncCallback callback, object state, IEnumerable<FolderId> folderIds, int timeout, string watermark, params EventType[] eventTypes) => NotServed<IAsyncResult>("BeginSubscribeToPullNotifications");
        public PullSubscription SubscribeToPullNotificationsOnAllFolders(int timeout, string watermark, params EventType[] eventTypes) => NotServed<PullSubscription>("SubscribeToPullNotificationsOnAllFolders");
        public IAsyncResult BeginSubscribeToPullNotificationsOnAllFolders(AsyncCallback callback, object state, int timeout, string watermark, params EventType[] eventTypes) => NotServed<IAsyncResult>("BeginSubscribeToPullNotificationsOnAllFolders");
        public PullSubscription EndSubscribeToPullNotifications(IAsyncResult asyncResult) => NotServed<PullSubscription>("EndSubscribeToPullNotifications");
        public PushSubscription SubscribeToPushNotifications(IEnumerable<FolderId> folderIds, Uri url, int frequency, string watermark, params EventType[] eventTypes) => NotServed<PushSubscription>("SubscribeToPushNotifications");
        public IAsyncResult BeginSubscribeToPushNotifications(AsyncCallback callback, object state, IEnumerable<FolderId> folderIds, Uri url, int frequency, string watermark, params EventType[] eventTypes) => NotServed<IAsyncResult>("BeginSubscribeToPushNotifications");
        public PushSubscription SubscribeToPushNotifications(IEnumerable<FolderId> folderIds, Uri url, int frequency, string watermark, string callerData, params EventType[] eventTypes) => NotServed<PushSubscription>("SubscribeToPushNotifications");
        public IAsyncResult BeginSubscribeToPushNotifications(AsyncCallback callback, object state, IEnumerable<FolderId> folderIds, Uri url, int frequency, string watermark, string callerData, params EventType[] eventTypes) => NotServed<IAsyncResult>("BeginSubscribeToPushNotifications");
        public PushSubscription SubscribeToPushNotificationsOnAllFolders(Uri url, int frequency, string watermark, params EventType[] eventTypes) => NotServed<PushSubscription>("SubscribeToPushNotificationsOnAllFolders");
        public IAsyncResult BeginSubscribeToPushNotificationsOnAllFolders(AsyncCallback callback, object state, Uri url, int frequency, string watermark, params EventType[] eventTypes) => NotServed<IAsyncResult>("BeginSubscribeToPushNotificationsOnAllFolders");
        public PushSubscription SubscribeToPushNotificationsOnAllFolders(Uri url, int frequency, string watermark, string callerData, params EventType[] eventTypes) => NotServed<PushSubscription>("SubscribeToPushNotificationsOnAllFolders");
        public IAsyncResult BeginSubscribeToPushNotificationsOnAllFolders(AsyncCallback callback, object state, Uri url, int frequency, string watermark, string callerData, params EventType[] eventTypes) => NotServed<IAsyncResult>("BeginSubscribeToPushNotificationsOnAllFolders");
        public PushSubscription EndSubscribeToPushNotifications(IAsyncResult asyncResult) => NotServed<PushSubscription>("EndSubscribeToPushNotifications");
        public void SetTeamMailbox(EmailAddress emailAddress, Uri sharePointSiteUrl, TeamMailboxLifecycleState state) => NotServed("SetTeamMailbox");
        public void UnpinTeamMailbox(EmailAddress emailAddress) => NotServed("UnpinTeamMailbox");
        public StreamingSubscription SubscribeToStreamingNotifications(IEnumerable<FolderId> folderIds, params EventType[] eventTypes) => Store.StoreTrace.Call(this, "Subscribe", new { FolderIds = folderIds, EventTypes = eventTypes }, () => Store.StoreStreaming.Subscribe(this, folderIds, eventTypes));
        public IAsyncResult BeginSubscribeToStreamingNotifications(AsyncCallback callback, object state, IEnumerable<FolderId> folderIds, params EventType[] eventTypes) => NotServed<IAsyncResult>("BeginSubscribeToStreamingNotifications");
        public StreamingSubscription SubscribeToStreamingNotificationsOnAllFolders(params EventType[] eventTypes) => NotServed<StreamingSubscription>("SubscribeToStreamingNotificationsOnAllFolders");
        public IAsyncResult BeginSubscribeToStreamingNotificationsOnAllFolders(AsyncCallback callback, object state, params EventType[] eventTypes) => NotServed<IAsyncResult>("BeginSubscribeToStreamingNotificationsOnAllFolders");
        public StreamingSubscription EndSubscribeToStreamingNotifications(IAsyncResult asyncResult) => NotServed<StreamingSubscription>("EndSubscribeToStreamingNotifications");
        public ChangeCollection<FolderChange> SyncFolderHierarchy(PropertySet propertySet, string syncState) => NotServed<ChangeCollection<FolderChange>>("SyncFolderHierarchy");
        public IAsyncResult BeginSyncFolderHierarchy(AsyncCallback callback, object state, PropertySet propertySet, string syncState) => NotServed<IAsyncResult>("BeginSyncFolderHierarchy");
        public ChangeCollection<FolderChange> SyncFolderHierarchy(FolderId syncFolderId, PropertySet propertySet, string syncState) => NotServed<ChangeCollection<FolderChange>>("SyncFolderHierarchy");
        public IAsyncResult BeginSyncFolderHierarchy(AsyncCallback callback, object state, FolderId syncFolderId, PropertySet propertySet, string syncState) => NotServed<IAsyncResult>("BeginSyncFolderHierarchy");
        public ChangeCollection<FolderChange> EndSyncFolderHierarchy(IAsyncResult asyncResult) => NotServed<ChangeCollection<FolderChange>>("EndSyncFolderHierarchy");
        public ChangeCollection<ItemChange> SyncFolderItems(FolderId syncFolderId,PropertySet propertySet,IEnumerable<ItemId> ignoredItemIds,int maxChangesReturned,SyncFolderItemsScope syncScope,string syncState) => SyncFolderItems(syncFolderId, propertySet, ignoredItemIds, maxChangesReturned, 0, syncScope, syncState);
        public IAsyncResult BeginSyncFolderItems(AsyncCallback callback,object state,FolderId syncFolderId,PropertySet propertySet,IEnumerable<ItemId> ignoredItemIds,int maxChangesReturned,SyncFolderItemsScope syncScope,string syncState) => NotServed<IAsyncResult>("BeginSyncFolderItems");
        public ChangeCollection<ItemChange> EndSyncFolderItems(IAsyncResult asyncResult) => NotServed<ChangeCollection<ItemChange>>("EndSyncFolderItems");
        public Collection<DelegateUserResponse> UpdateDelegates(Mailbox mailbox, MeetingRequestsDeliveryScope? meetingRequestsDeliveryScope, IEnumerable<DelegateUser> delegateUsers) => NotServed<Collection<DelegateUserResponse>>("UpdateDelegates");
        public Collection<DelegateUserResponse> UpdateDelegates(Mailbox mailbox, MeetingRequestsDeliveryScope? meetingRequestsDeliveryScope, params DelegateUser[] delegateUsers) => NotServed<Collection<DelegateUserResponse>>("UpdateDelegates");
        public void UpdateInboxRules(IEnumerable<RuleOperation> operations, bool removeOutlookRuleBlob) => NotServed("UpdateInboxRules");
        public void UpdateInboxRules(IEnumerable<RuleOperation> operations, bool removeOutlookRuleBlob, string mailboxSmtpAddress) => NotServed("UpdateInboxRules");
        public GetDiscoverySearchConfigurationResponse GetDiscoverySearchConfiguration(string searchId, bool expandGroupMembership, bool inPlaceHoldConfigurationOnly) => NotServed<GetDiscoverySearchConfigurationResponse>("GetDiscoverySearchConfiguration");
        public GetSearchableMailboxesResponse GetSearchableMailboxes(string searchFilter, bool expandGroupMembership) => NotServed<GetSearchableMailboxesResponse>("GetSearchableMailboxes");
        public ServiceResponseCollection<SearchMailboxesResponse> SearchMailboxes(IEnumerable<MailboxQuery> mailboxQueries, SearchResultType resultType) => NotServed<ServiceResponseCollection<SearchMailboxesResponse>>("SearchMailboxes");
        public ServiceResponseCollection<SearchMailboxesResponse> SearchMailboxes(IEnumerable<MailboxQuery> mailboxQueries, SearchResultType resultType, string sortByProperty, SortDirection sortOrder, int pageSize, SearchPageDirection pageDirection, string pageItemReference) => NotServed<ServiceResponseCollection<SearchMailboxesResponse>>("SearchMailboxes");
        public ServiceResponseCollection<SearchMailboxesResponse> SearchMailboxes(SearchMailboxesParameters searchParameters) => NotServed<ServiceResponseCollection<SearchMailboxesResponse>>("SearchMailboxes");
        public IAsyncResult BeginSearchMailboxes(AsyncCallback callback, object state, SearchMailboxesParameters searchParameters) => NotServed<IAsyncResult>("BeginSearchMailboxes");
        public ServiceResponseCollection<SearchMailboxesResponse> EndSearchMailboxes(IAsyncResult asyncResult) => NotServed<ServiceResponseCollection<SearchMailboxesResponse>>("EndSearchMailboxes");
        public SetHoldOnMailboxesResponse SetHoldOnMailboxes(string holdId, HoldAction actionType, string query, string[] mailboxes) => NotServed<SetHoldOnMailboxesResponse>("SetHoldOnMailboxes");
        public SetHoldOnMailboxesResponse SetHoldOnMailboxes(string holdId, HoldAction actionType, string query, string inPlaceHoldIdentity) => NotServed<SetHoldOnMailboxesResponse>("SetHoldOnMailboxes");
        public SetHoldOnMailboxesResponse SetHoldOnMailboxes(SetHoldOnMailboxesParameters parameters) => NotServed<SetHoldOnMailboxesResponse>("SetHoldOnMailboxes");
        public SetHoldOnMailboxesResponse SetHoldOnMailboxes(string holdId, HoldAction actionType, string query, string inPlaceHoldIdentity, string itemHoldPeriod) => NotServed<SetHoldOnMailboxesResponse>("SetHoldOnMailboxes");
        public GetHoldOnMailboxesResponse GetHoldOnMailboxes(string holdId) => NotServed<GetHoldOnMailboxesResponse>("GetHoldOnMailboxes");
        public GetNonIndexableItemDetailsResponse GetNonIndexableItemDetails(string[] mailboxes) => NotServed<GetNonIndexableItemDetailsResponse>("GetNonIndexableItemDetails");
        public GetNonIndexableItemDetailsResponse GetNonIndexableItemDetails(string[] mailboxes, int? pageSize, string pageItemReference, SearchPageDirection? pageDirection) => NotServed<GetNonIndexableItemDetailsResponse>("GetNonIndexableItemDetails");
        public GetNonIndexableItemDetailsResponse GetNonIndexableItemDetails(GetNonIndexableItemDetailsParameters parameters) => NotServed<GetNonIndexableItemDetailsResponse>("GetNonIndexableItemDetails");
        public IAsyncResult BeginGetNonIndexableItemDetails(AsyncCallback callback, object state, GetNonIndexableItemDetailsParameters parameters) => NotServed<IAsyncResult>("BeginGetNonIndexableItemDetails");
        public GetNonIndexableItemDetailsResponse EndGetNonIndexableItemDetails(IAsyncResult asyncResult) => NotServed<GetNonIndexableItemDetailsResponse>("EndGetNonIndexableItemDetails");
        public GetNonIndexableItemStatisticsResponse GetNonIndexableItemStatistics(string[] mailboxes) => NotServed<GetNonIndexableItemStatisticsResponse>("GetNonIndexableItemStatistics");
        public GetNonIndexableItemStatisticsResponse GetNonIndexableItemStatistics(GetNonIndexableItemStatisticsParameters parameters) => NotServed<GetNonIndexableItemStatisticsResponse>("GetNonIndexableItemStatistics");
        public IAsyncResult BeginGetNonIndexableItemStatistics(AsyncCallback callback, object state, GetNonIndexableItemStatisticsParameters parameters) => NotServed<IAsyncResult>("BeginGetNonIndexableItemStatistics");
        public GetNonIndexableItemStatisticsResponse EndGetNonIndexableItemStatistics(IAsyncResult asyncResult) => NotServed<GetNonIndexableItemStatisticsResponse>("EndGetNonIndexableItemStatistics");
        public GetUserRetentionPolicyTagsResponse GetUserRetentionPolicyTags() => NotServed<GetUserRetentionPolicyTagsResponse>("GetUserRetentionPolicyTags");
        public ServiceResponseCollection<GetClientAccessTokenResponse> GetClientAccessToken(IEnumerable<KeyValuePair<string, ClientAccessTokenType>> idAndTypes) => NotServed<ServiceResponseCollection<GetClientAccessTokenResponse>>("GetClientAccessToken");
        public ServiceResponseCollection<GetClientAccessTokenResponse> GetClientAccessToken(ClientAccessTokenRequest[] tokenRequests) => NotServed<ServiceResponseCollection<GetClientAccessTokenResponse>>("GetClientAccessToken");
        public Collection<XmlDocument> GetAppManifests() => NotServed<Collection<XmlDocument>>("GetAppManifests");
        public Collection<ClientApp> GetAppManifests(string apiVersionSupported, string schemaVersionSupported) => NotServed<Collection<ClientApp>>("GetAppManifests");
        public void InstallApp(Stream manifestStream) => NotServed("InstallApp");
        public void UninstallApp(string id) => NotServed("UninstallApp");
        public void DisableApp(string id, DisableReasonType disableReason) => NotServed("DisableApp");
        public string GetAppMarketplaceUrl() => NotServed<string>("GetAppMarketplaceUrl");
        public string GetAppMarketplaceUrl(string apiVersionSupported, string schemaVersionSupported) => NotServed<string>("GetAppMarketplaceUrl");
        public GetClientExtensionResponse GetClientExtension(StringList requestedExtensionIds, bool shouldReturnEnabledOnly, bool isUserScope, string userId, StringList userEnabledExtensionIds, StringList userDisabledExtensionIds, bool isDebug) => NotServed<GetClientExtensionResponse>("GetClientExtension");
        public void SetClientExtension(List<SetClientExtensionAction> actions) => NotServed("SetClientExtension");
        public ServiceResponseCollection<UpdateItemResponse> UpdateItems(IEnumerable<Item> items, FolderId savedItemsDestinationFolderId, ConflictResolutionMode conflictResolution, MessageDisposition? messageDisposition, SendInvitationsOrCancellationsMode? sendInvitationsOrCancellationsMode) => NotServed<ServiceResponseCollection<UpdateItemResponse>>("UpdateItems");
        public ServiceResponseCollection<UpdateItemResponse> UpdateItems(IEnumerable<Item> items, FolderId savedItemsDestinationFolderId, ConflictResolutionMode conflictResolution, MessageDisposition? messageDisposition, SendInvitationsOrCancellationsMode? sendInvitationsOrCancellationsMode, bool suppressReadReceipts) => NotServed<ServiceResponseCollection<UpdateItemResponse>>("UpdateItems");
        public ServiceResponseCollection<GetAttachmentResponse> GetAttachments(Attachment[] attachments, BodyType? bodyType, IEnumerable<PropertyDefinitionBase> additionalProperties) => NotServed<ServiceResponseCollection<GetAttachmentResponse>>("GetAttachments");
        public ServiceResponseCollection<GetAttachmentResponse> GetAttachments(string[] attachmentIds, BodyType? bodyType, IEnumerable<PropertyDefinitionBase> additionalProperties) => NotServed<ServiceResponseCollection<GetAttachmentResponse>>("GetAttachments");
        public IAsyncResult BeginGetUserPhoto(AsyncCallback callback, object state, string emailAddress, string userPhotoSize, string entityTag) => NotServed<IAsyncResult>("BeginGetUserPhoto");
        public IAsyncResult BeginSubscribeToGroupPushNotifications(AsyncCallback callback, object state, string groupMailboxSmtp, Uri url, int frequency, string watermark, string callerData, params EventType[] eventTypes) => NotServed<IAsyncResult>("BeginSubscribeToGroupPushNotifications");
        public IAsyncResult BeginSyncFolderItems(AsyncCallback callback, object state, FolderId syncFolderId, PropertySet propertySet, IEnumerable<ItemId> ignoredItemIds, int maxChangesReturned, int numberOfDays, SyncFolderItemsScope syncScope, string syncState) => NotServed<IAsyncResult>("BeginSyncFolderItems");
        public ServiceResponseCollection<GetFolderResponse> BindToFolders(IEnumerable<FolderId> folderIds, PropertySet propertySet) => NotServed<ServiceResponseCollection<GetFolderResponse>>("BindToFolders");
        public ServiceResponseCollection<GetItemResponse> BindToGroupItems(IEnumerable<ItemId> itemIds, PropertySet propertySet, string anchorMailbox) => NotServed<ServiceResponseCollection<GetItemResponse>>("BindToGroupItems");
        public GetUserPhotoResults EndGetUserPhoto(IAsyncResult asyncResult) => NotServed<GetUserPhotoResults>("EndGetUserPhoto");
        public PushSubscription EndSubscribeToGroupPushNotifications(IAsyncResult asyncResult) => NotServed<PushSubscription>("EndSubscribeToGroupPushNotifications");
        public Collection<Conversation> FindGroupConversation(ViewBase view, FolderId folderId, string anchorMailbox) => NotServed<Collection<Conversation>>("FindGroupConversation");
        public FindPeopleResults FindPeople(FolderId folderId, SearchFilter searchFilter, ViewBase view) => NotServed<FindPeopleResults>("FindPeople");
        public ICollection<Persona> FindPeople(FolderId folderId, SearchFilter searchFilter, ViewBase view, string queryString) => NotServed<ICollection<Persona>>("FindPeople");
        public FindPeopleResults FindPeople(WellKnownFolderName folderName, SearchFilter searchFilter, ViewBase view) => NotServed<FindPeopleResults>("FindPeople");
        public ICollection<Persona> FindPeople(WellKnownFolderName folderName, SearchFilter searchFilter, ViewBase view, string queryString) => NotServed<ICollection<Persona>>("FindPeople");
        public ConversationResponse GetGroupConversationItems(ConversationId conversationId, PropertySet propertySet, string syncState, IEnumerable<FolderId> foldersToIgnore, ConversationSortOrder? sortOrder, string anchorMailbox) => NotServed<ConversationResponse>("GetGroupConversationItems");
        public GetOMEConfigurationResponse GetOMEConfiguration() => NotServed<GetOMEConfigurationResponse>("GetOMEConfiguration");
        public Collection<Person> GetPeopleInsights(IEnumerable<string> emailAddresses) => NotServed<Collection<Person>>("GetPeopleInsights");
        public int GetUnifiedGroupUnseenCount(string groupMailboxSmtpAddress, DateTime lastVisitedTimeUtc) => NotServed<int>("GetUnifiedGroupUnseenCount");
        public GetUserPhotoResults GetUserPhoto(string emailAddress, string userPhotoSize, string entityTag) => NotServed<GetUserPhotoResults>("GetUserPhoto");
        public Collection<Microsoft.Exchange.WebServices.Data.Groups.UnifiedGroupsSet> GetUserUnifiedGroups(IEnumerable<Microsoft.Exchange.WebServices.Data.Groups.RequestedUnifiedGroupsSet> requestedUnifiedGroupsSets) => NotServed<Collection<Microsoft.Exchange.WebServices.Data.Groups.UnifiedGroupsSet>>("GetUserUnifiedGroups");
        public Collection<Microsoft.Exchange.WebServices.Data.Groups.UnifiedGroupsSet> GetUserUnifiedGroups(IEnumerable<Microsoft.Exchange.WebServices.Data.Groups.RequestedUnifiedGroupsSet> requestedUnifiedGroupsSets, string userSmtpAddress) => NotServed<Collection<Microsoft.Exchange.WebServices.Data.Groups.UnifiedGroupsSet>>("GetUserUnifiedGroups");
        public void RegisterConsent(string id, Microsoft.Exchange.WebServices.Data.Enumerations.ConsentState state) => NotServed("RegisterConsent");
        public void SetOMEConfiguration(string xml) => NotServed("SetOMEConfiguration");
        public void SetUnifiedGroupLastVisitedTime(string groupMailboxSmtpAddress, DateTime lastVisitedTimeUtc) => NotServed("SetUnifiedGroupLastVisitedTime");
        public PushSubscription SubscribeToGroupPushNotifications(string groupMailboxSmtp, Uri url, int frequency, string watermark, string callerData, params EventType[] eventTypes) => NotServed<PushSubscription>("SubscribeToGroupPushNotifications");
        /// <summary>
        /// syncScope appears in the traced arguments but is not passed to
        /// Store.StoreSync.SyncFolderItems, so every scope value gives the same result here. The
        /// EWS Managed API sends the scope so the server can include associated items.
        /// </summary>
        public ChangeCollection<ItemChange> SyncFolderItems(FolderId syncFolderId, PropertySet propertySet, IEnumerable<ItemId> ignoredItemIds, int maxChangesReturned, int numberOfDays, SyncFolderItemsScope syncScope, string syncState) => Store.StoreTrace.Call(this, "SyncFolderItems", new { SyncFolderId = syncFolderId, PropertySet = propertySet, IgnoredItemIds = ignoredItemIds, MaxChangesReturned = maxChangesReturned, NumberOfDays = numberOfDays, SyncScope = syncScope, SyncState = syncState }, () => Store.StoreSync.SyncFolderItems(this, syncFolderId, propertySet, ignoredItemIds, maxChangesReturned, numberOfDays, syncState));
    }
}
