/*
 * Declares the whole service surface that wrappers and callers program against, mirroring the EWS
 * Managed API's ExchangeService. Wherever a wrapper exists it returns this library's base types,
 * such as ItemBase, AppointmentBase and FindItemsResultsBase; elsewhere it returns the library's
 * own types. Only the two anchor-mailbox helpers have working bodies, and both go through
 * HttpHeaders, so they depend on a subclass overriding that property. Everything else is virtual
 * and fails at run time until it is overridden; the compiler does not force a subclass to supply
 * any of it. The Bind members are protected internal, so only this assembly and subclasses can
 * call them.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Net;
using System.Xml;
using Microsoft.Exchange.WebServices.Autodiscover;
using Microsoft.Exchange.WebServices.Data;

namespace ExchangeWebServicesAbstractions
{
    /// <summary>
    /// The base abstraction of the EWS Exchange service. Its members mirror ExchangeService; every
    /// one throws NotImplementedException here, so a subclass overrides each member it expects
    /// callers to use (ExchangeServiceWrapper overrides them all).
    /// </summary>
    public abstract class ExchangeBaseService : IExchangeServiceBase
    {
        /// <summary>
        /// The HTTP header that routes a request to the mailbox it concerns.
        /// </summary>
        private const string AnchorMailboxHeaderName = "X-AnchorMailbox";

        /// <summary>
        /// Gets the value of the X-AnchorMailbox header, or null when it is not set.
        /// </summary>
        public string GetAnchorMailbox()
        {
            // Uses TryGetValue because the IDictionary indexer throws KeyNotFoundException for an
            // absent key; an unset header therefore comes back as null instead of failing.
            string anchorMailbox;
            // Reads through the overridable HttpHeaders, so on a subclass that does not override
            // it, this helper throws before it reaches any dictionary.
            return HttpHeaders.TryGetValue(AnchorMailboxHeaderName, out anchorMailbox) ? anchorMailbox : null;
        }

        /// <summary>
        /// Sets the X-AnchorMailbox header sent with every request; null removes it.
        /// </summary>
        /// <param name="smtpAddress">The SMTP address of the anchor mailbox.</param>
        public void SetAnchorMailbox(string smtpAddress)
        {
            // Null takes the removal path, so this method never stores a null value for the
            // header, and removing an absent key just returns false, so clearing an unset header
            // does nothing. A non-null address goes through the indexer, which adds the header or
            // overwrites the previous anchor.
            if (smtpAddress == null)
                HttpHeaders.Remove(AnchorMailboxHeaderName);
            else
                HttpHeaders[AnchorMailboxHeaderName] = smtpAddress;
        }

        #region Events

        /// <summary>
        /// Custom accessors with no backing delegate: += and -= throw here, so a subclass must
        /// override the event before any handler can be attached.
        /// </summary>
        virtual public event CustomXmlSerializationDelegate OnSerializeCustomSoapHeaders
        {
            add { throw new NotImplementedException(); }
            remove { throw new NotImplementedException(); }
        }

        /// <summary>
        /// Same shape as the serialization event: on a subclass that leaves it alone, attaching a
        /// handler fails at subscription time, not when headers arrive.
        /// </summary>
        virtual public event ResponseHeadersCapturedHandler OnResponseHeadersCaptured
        {
            add { throw new NotImplementedException(); }
            remove { throw new NotImplementedException(); }
        }

        #endregion

        #region Properties

        /// <summary>
        /// Every settable property below throws from both accessors; overriding just the getter
        /// leaves the inherited setter throwing, so override both when callers assign.
        /// </summary>
        virtual public bool AcceptGzipEncoding
        {
            get { throw new NotImplementedException(); }
            set { throw new NotImplementedException(); }
        }

        /// <summary>
        /// Separate from ReturnClientRequestId; overriding one of them does not make the other
        /// work.
        /// </summary>
        virtual public string ClientRequestId
        {
            get { throw new NotImplementedException(); }
            set { throw new NotImplementedException(); }
        }

        /// <summary>
        /// A boolean with no default at this level; reading it throws rather than returning false.
        /// </summary>
        virtual public bool ReturnClientRequestId
        {
            get { throw new NotImplementedException(); }
            set { throw new NotImplementedException(); }
        }

        virtual public string ConnectionGroupName
        {
            get { throw new NotImplementedException(); }
            set { throw new NotImplementedException(); }
        }

        /// <summary>
        /// Reference-typed settings such as this container have no default here; the getter throws
        /// rather than returning null until it is overridden.
        /// </summary>
        virtual public CookieContainer CookieContainer
        {
            get { throw new NotImplementedException(); }
            set { throw new NotImplementedException(); }
        }

        virtual public ExchangeCredentials Credentials
        {
            get { throw new NotImplementedException(); }
            set { throw new NotImplementedException(); }
        }

        /// <summary>
        /// Get-only: headers are changed inside the returned dictionary rather than by replacing
        /// it, which is how SetAnchorMailbox adds and removes its entry, so a subclass must return
        /// a mutable dictionary for that helper to work.
        /// </summary>
        virtual public IDictionary<string, string> HttpHeaders
        {
            get { throw new NotImplementedException(); }
        }

        /// <summary>
        /// Response headers can only be read through this abstraction; there is no setter to
        /// override.
        /// </summary>
        virtual public IDictionary<string, string> HttpResponseHeaders
        {
            get { throw new NotImplementedException(); }
        }

        virtual public bool KeepAlive
        {
            get { throw new NotImplementedException(); }
            set { throw new NotImplementedException(); }
        }

        virtual public bool PreAuthenticate
        {
            get { throw new NotImplementedException(); }
            set { throw new NotImplementedException(); }
        }

        /// <summary>
        /// No setter: an override can supply only the getter, because C# does not let an override
        /// add an accessor the base lacks.
        /// </summary>
        virtual public ExchangeVersion RequestedServerVersion
        {
            get { throw new NotImplementedException(); }
        }

        virtual public bool SendClientLatencies
        {
            get { throw new NotImplementedException(); }
            set { throw new NotImplementedException(); }
        }

        /// <summary>
        /// Also get-only; TimeZone and UnifiedMessaging below follow the same rule.
        /// </summary>
        virtual public ExchangeServerInfo ServerInfo
        {
            get { throw new NotImplementedException(); }
        }

        /// <summary>
        /// An int with no range check at this level; any handling of negative or zero values
        /// belongs to the override.
        /// </summary>
        virtual public int Timeout
        {
            get { throw new NotImplementedException(); }
            set { throw new NotImplementedException(); }
        }

        /// <summary>
        /// Tracing is configured through three separate members, TraceEnabled, TraceFlags and
        /// TraceListener, and each needs its own override.
        /// </summary>
        virtual public bool TraceEnabled
        {
            get { throw new NotImplementedException(); }
            set { throw new NotImplementedException(); }
        }

        virtual public TraceFlags TraceFlags
        {
            get { throw new NotImplementedException(); }
            set { throw new NotImplementedException(); }
        }

        virtual public ITraceListener TraceListener
        {
            get { throw new NotImplementedException(); }
            set { throw new NotImplementedException(); }
        }

        /// <summary>
        /// UseDefaultCredentials and Credentials are separate overrides; this class does not tie
        /// one to the other.
        /// </summary>
        virtual public bool UseDefaultCredentials
        {
            get { throw new NotImplementedException(); }
            set { throw new NotImplementedException(); }
        }

        virtual public string UserAgent
        {
            get { throw new NotImplementedException(); }
            set { throw new NotImplementedException(); }
        }

        /// <summary>
        /// IWebProxy is a System.Net interface, so an override can return any proxy implementation.
        /// </summary>
        virtual public IWebProxy WebProxy
        {
            get { throw new NotImplementedException(); }
            set { throw new NotImplementedException(); }
        }

        virtual public bool EnableScpLookup
        {
            get { throw new NotImplementedException(); }
            set { throw new NotImplementedException(); }
        }

        virtual public bool TraceEnablePrettyPrinting
        {
            get { throw new NotImplementedException(); }
            set { throw new NotImplementedException(); }
        }

        virtual public IFileAttachmentContentHandler FileAttachmentContentHandler
        {
            get { throw new NotImplementedException(); }
            set { throw new NotImplementedException(); }
        }

        virtual public ImpersonatedUserId ImpersonatedUserId
        {
            get { throw new NotImplementedException(); }
            set { throw new NotImplementedException(); }
        }

        virtual public ManagementRoles ManagementRoles
        {
            get { throw new NotImplementedException(); }
            set { throw new NotImplementedException(); }
        }

        virtual public CultureInfo PreferredCulture
        {
            get { throw new NotImplementedException(); }
            set { throw new NotImplementedException(); }
        }

        virtual public DateTimePrecision DateTimePrecision
        {
            get { throw new NotImplementedException(); }
            set { throw new NotImplementedException(); }
        }

        virtual public TimeZoneInfo TimeZone
        {
            get { throw new NotImplementedException(); }
        }

        virtual public UnifiedMessaging UnifiedMessaging
        {
            get { throw new NotImplementedException(); }
        }

        /// <summary>
        /// The endpoint can be set here directly or discovered through AutodiscoverUrl; both paths
        /// throw until they are overridden.
        /// </summary>
        virtual public Uri Url
        {
            get { throw new NotImplementedException(); }
            set { throw new NotImplementedException(); }
        }

        #endregion

        #region Methods

        /// <summary>
        /// The sequence overload and the params overload are independent virtuals, so overriding
        /// one still leaves the other throwing; the same holds for every params and IEnumerable
        /// pair in this class.
        /// </summary>
        virtual public Collection<DelegateUserResponse> AddDelegates(Mailbox mailbox, MeetingRequestsDeliveryScope? meetingRequestsDeliveryScope, IEnumerable<DelegateUser> delegateUsers)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// params lets callers list delegates inline; a call with no delegates passes a zero-length
        /// array, not null.
        /// </summary>
        virtual public Collection<DelegateUserResponse> AddDelegates(Mailbox mailbox, MeetingRequestsDeliveryScope? meetingRequestsDeliveryScope, params DelegateUser[] delegateUsers)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The callback overload is a separate member, so overriding only this one leaves the
        /// callback form throwing.
        /// </summary>
        virtual public void AutodiscoverUrl(string emailAddress)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// validateRedirectionUrlCallback is a delegate supplied by the caller; the single-argument
        /// form gives no way to pass one.
        /// </summary>
        virtual public void AutodiscoverUrl(string emailAddress, AutodiscoverRedirectionUrlValidationCallback validateRedirectionUrlCallback)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Returns the wrapper response collection rather than the library's
        /// ServiceResponseCollection, unlike BindToFolders and BindToGroupItems further down.
        /// </summary>
        virtual public ServiceResponseCollectionBase<GetItemResponseBase> BindToItems(IEnumerable<ItemId> itemIds, PropertySet propertySet)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Single-id form; ConvertIds below takes a batch and returns the native per-id response
        /// collection.
        /// </summary>
        virtual public AlternateIdBase ConvertId(AlternateIdBase id, IdFormat destinationFormat)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Batch form of ConvertId; it returns the native ConvertIdResponse collection, with no
        /// wrapper in between.
        /// </summary>
        virtual public ServiceResponseCollection<ConvertIdResponse> ConvertIds(IEnumerable<AlternateIdBase> ids, IdFormat destinationFormat)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The three-argument form adds returnNewItemIds; as separate virtuals, each must be
        /// overridden on its own.
        /// </summary>
        virtual public ServiceResponseCollection<MoveCopyItemResponse> CopyItems(IEnumerable<ItemId> itemIds, FolderId destinationFolderId)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Same as the two-argument form plus returnNewItemIds; the return type does not change
        /// with the flag.
        /// </summary>
        virtual public ServiceResponseCollection<MoveCopyItemResponse> CopyItems(IEnumerable<ItemId> itemIds, FolderId destinationFolderId, bool returnNewItemIds)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Each pair couples a conversation with a nullable DateTime, so any entry can carry no
        /// time.
        /// </summary>
        virtual public ServiceResponseCollection<ServiceResponse> CopyItemsInConversations(IEnumerable<KeyValuePair<ConversationId, DateTime?>> idLastSyncTimePairs, FolderId contextFolderId, FolderId destinationFolderId)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Takes native Item instances, not ItemBase; a caller holding a wrapper reaches the native
        /// object through IServiceObjectWrapper.ServiceObject and casts it.
        /// </summary>
        virtual public ServiceResponseCollection<ServiceResponse> CreateItems(IEnumerable<Item> items, FolderId parentFolderId, MessageDisposition? messageDisposition, SendInvitationsMode? sendInvitationsMode)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The cancellation and task-occurrence modes are nullable, so a call can pass null for
        /// either.
        /// </summary>
        virtual public ServiceResponseCollection<ServiceResponse> DeleteItems(IEnumerable<ItemId> itemIds, DeleteMode deleteMode, SendCancellationsMode? sendCancellationsMode, AffectedTaskOccurrence? affectedTaskOccurrences)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The only addition over the previous overload is suppressReadReceipt; the return type is
        /// unchanged.
        /// </summary>
        virtual public ServiceResponseCollection<ServiceResponse> DeleteItems(IEnumerable<ItemId> itemIds, DeleteMode deleteMode, SendCancellationsMode? sendCancellationsMode, AffectedTaskOccurrence? affectedTaskOccurrences, bool suppressReadReceipt)
        {
            throw new NotImplementedException();
        }

        virtual public ServiceResponseCollection<ServiceResponse> DeleteItemsInConversations(IEnumerable<KeyValuePair<ConversationId, DateTime?>> idLastSyncTimePairs, FolderId contextFolderId, DeleteMode deleteMode)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Returns a MarkAsJunkResponse collection specific to this call rather than the generic
        /// ServiceResponse collection.
        /// </summary>
        virtual public ServiceResponseCollection<MarkAsJunkResponse> MarkAsJunk(IEnumerable<ItemId> itemIds, bool isJunk, bool moveItem)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The Disable and Enable conversation actions below all take a processSynchronously flag;
        /// the Enable forms add what to apply, such as categories or a destination folder.
        /// </summary>
        virtual public ServiceResponseCollection<ServiceResponse> DisableAlwaysCategorizeItemsInConversations(IEnumerable<ConversationId> conversationId, bool processSynchronously)
        {
            throw new NotImplementedException();
        }

        virtual public ServiceResponseCollection<ServiceResponse> DisableAlwaysDeleteItemsInConversations(IEnumerable<ConversationId> conversationId, bool processSynchronously)
        {
            throw new NotImplementedException();
        }

        virtual public ServiceResponseCollection<ServiceResponse> DisableAlwaysMoveItemsInConversations(IEnumerable<ConversationId> conversationIds, bool processSynchronously)
        {
            throw new NotImplementedException();
        }

        virtual public ServiceResponseCollection<ServiceResponse> EnableAlwaysCategorizeItemsInConversations(IEnumerable<ConversationId> conversationId, IEnumerable<string> categories, bool processSynchronously)
        {
            throw new NotImplementedException();
        }

        virtual public ServiceResponseCollection<ServiceResponse> EnableAlwaysDeleteItemsInConversations(IEnumerable<ConversationId> conversationId, bool processSynchronously)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The Enable move action takes the destination folder only as a FolderId; it has no
        /// WellKnownFolderName form.
        /// </summary>
        virtual public ServiceResponseCollection<ServiceResponse> EnableAlwaysMoveItemsInConversations(IEnumerable<ConversationId> conversationId, FolderId destinationFolderId, bool processSynchronously)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Four ways to name the group: an EmailAddress, an ItemId, a bare SMTP address, or an
        /// address with its routing type; each overload is overridden separately.
        /// </summary>
        virtual public ExpandGroupResults ExpandGroup(EmailAddress emailAddress)
        {
            throw new NotImplementedException();
        }

        virtual public ExpandGroupResults ExpandGroup(ItemId groupId)
        {
            throw new NotImplementedException();
        }

        virtual public ExpandGroupResults ExpandGroup(string smtpAddress)
        {
            throw new NotImplementedException();
        }

        virtual public ExpandGroupResults ExpandGroup(string address, string routingType)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Results are typed as AppointmentBase, so callers get appointment abstractions rather
        /// than native Appointment items.
        /// </summary>
        virtual public FindItemsResultsBase<AppointmentBase> FindAppointments(FolderId parentFolderId, CalendarView calendarView)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// WellKnownFolderName form of the same search; both forms take a CalendarView rather than
        /// a general ViewBase.
        /// </summary>
        virtual public FindItemsResultsBase<AppointmentBase> FindAppointments(WellKnownFolderName parentFolderName, CalendarView calendarView)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The only FindConversation overload that takes a ConversationIndexedItemView; the others
        /// take a ViewBase.
        /// </summary>
        virtual public ICollection<Conversation> FindConversation(ConversationIndexedItemView view, FolderId folderId)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Folder searches come in four shapes, by FolderId or WellKnownFolderName and with or
        /// without a SearchFilter, and all of them return FindFoldersResultsBase.
        /// </summary>
        virtual public FindFoldersResultsBase FindFolders(FolderId parentFolderId, FolderView view)
        {
            throw new NotImplementedException();
        }

        virtual public FindFoldersResultsBase FindFolders(WellKnownFolderName parentFolderName, FolderView view)
        {
            throw new NotImplementedException();
        }

        virtual public FindFoldersResultsBase FindFolders(FolderId parentFolderId, SearchFilter searchFilter, FolderView view)
        {
            throw new NotImplementedException();
        }

        virtual public FindFoldersResultsBase FindFolders(WellKnownFolderName parentFolderName, SearchFilter searchFilter, FolderView view)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Returns the native ArchiveItemResponse collection, not a wrapper type.
        /// </summary>
        virtual public ServiceResponseCollection<ArchiveItemResponse> ArchiveItems(IEnumerable<ItemId> itemIds, FolderId sourceFolderId)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The FindItems overloads vary the folder (FolderId or WellKnownFolderName), the criteria
        /// (SearchFilter, query string or none) and grouping; most Grouping variants return
        /// GroupedFindItemsResultsBase, and only the first two take returnHighlightTerms.
        /// </summary>
        virtual public FindItemsResultsBase<ItemBase> FindItems(FolderId parentFolderId, string queryString, bool returnHighlightTerms, ViewBase view)
        {
            throw new NotImplementedException();
        }

        virtual public FindItemsResultsBase<ItemBase> FindItems(FolderId parentFolderId, string queryString, bool returnHighlightTerms, ViewBase view, Grouping groupBy)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Plain listing with no criteria; paging is left to the ViewBase passed in.
        /// </summary>
        virtual public FindItemsResultsBase<ItemBase> FindItems(FolderId parentFolderId, ViewBase view)
        {
            throw new NotImplementedException();
        }

        virtual public FindItemsResultsBase<ItemBase> FindItems(WellKnownFolderName parentFolderName, ViewBase view)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Grouped form: the result type is GroupedFindItemsResultsBase, not the flat
        /// FindItemsResultsBase.
        /// </summary>
        virtual public GroupedFindItemsResultsBase<ItemBase> FindItems(FolderId parentFolderId, ViewBase view, Grouping groupBy)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The SearchFilter and query-string forms have matching signatures for each folder kind,
        /// so the overload chosen depends only on the type of criteria passed.
        /// </summary>
        virtual public FindItemsResultsBase<ItemBase> FindItems(FolderId parentFolderId, SearchFilter searchFilter, ViewBase view)
        {
            throw new NotImplementedException();
        }

        virtual public FindItemsResultsBase<ItemBase> FindItems(FolderId parentFolderId, string queryString, ViewBase view)
        {
            throw new NotImplementedException();
        }

        virtual public FindItemsResultsBase<ItemBase> FindItems(WellKnownFolderName parentFolderName, SearchFilter searchFilter, ViewBase view)
        {
            throw new NotImplementedException();
        }

        virtual public FindItemsResultsBase<ItemBase> FindItems(WellKnownFolderName parentFolderName, string queryString, ViewBase view)
        {
            throw new NotImplementedException();
        }

        virtual public GroupedFindItemsResultsBase<ItemBase> FindItems(FolderId parentFolderId, SearchFilter searchFilter, ViewBase view, Grouping groupBy)
        {
            throw new NotImplementedException();
        }

        virtual public GroupedFindItemsResultsBase<ItemBase> FindItems(FolderId parentFolderId, string queryString, ViewBase view, Grouping groupBy)
        {
            throw new NotImplementedException();
        }

        virtual public GroupedFindItemsResultsBase<ItemBase> FindItems(WellKnownFolderName parentFolderName, SearchFilter searchFilter, ViewBase view, Grouping groupBy)
        {
            throw new NotImplementedException();
        }

        virtual public GroupedFindItemsResultsBase<ItemBase> FindItems(WellKnownFolderName parentFolderName, string queryString, ViewBase view, Grouping groupBy)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Follows the AddDelegates pattern: a sequence overload and a params overload, each
        /// needing its own override.
        /// </summary>
        virtual public DelegateInformation GetDelegates(Mailbox mailbox, bool includePermissions, IEnumerable<UserId> userIds)
        {
            throw new NotImplementedException();
        }

        virtual public DelegateInformation GetDelegates(Mailbox mailbox, bool includePermissions, params UserId[] userIds)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The no-argument form has no mailbox parameter; the overload below names the mailbox by
        /// SMTP address.
        /// </summary>
        virtual public RuleCollection GetInboxRules()
        {
            throw new NotImplementedException();
        }

        virtual public RuleCollection GetInboxRules(string mailboxSmtpAddress)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Both room members return native collections of EmailAddress; no wrapper is involved.
        /// </summary>
        virtual public EmailAddressCollection GetRoomLists()
        {
            throw new NotImplementedException();
        }

        virtual public Collection<EmailAddress> GetRooms(EmailAddress emailAddress)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The return type changes with the arguments: the two shorter forms return an
        /// ICollection&lt;Conversation&gt;, while the forms with returnHighlightTerms return
        /// FindConversationResults.
        /// </summary>
        virtual public ICollection<Conversation> FindConversation(ViewBase view, FolderId folderId)
        {
            throw new NotImplementedException();
        }

        virtual public ICollection<Conversation> FindConversation(ViewBase view, FolderId folderId, string queryString)
        {
            throw new NotImplementedException();
        }

        virtual public FindConversationResults FindConversation(ViewBase view, FolderId folderId, string queryString, bool returnHighlightTerms)
        {
            throw new NotImplementedException();
        }

        virtual public FindConversationResults FindConversation(ViewBase view, FolderId folderId, string queryString, bool returnHighlightTerms, MailboxSearchLocation? mailboxScope)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Batch form taking ConversationRequest entries; the single-conversation overload below
        /// takes a syncState and returns one ConversationResponse.
        /// </summary>
        virtual public ServiceResponseCollection<GetConversationItemsResponse> GetConversationItems(IEnumerable<ConversationRequest> conversations, PropertySet propertySet, IEnumerable<FolderId> foldersToIgnore, ConversationSortOrder? sortOrder)
        {
            throw new NotImplementedException();
        }

        virtual public ConversationResponse GetConversationItems(ConversationId conversationId, PropertySet propertySet, string syncState, IEnumerable<FolderId> foldersToIgnore, ConversationSortOrder? sortOrder)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Same as the batch form, with a nullable mailboxScope added.
        /// </summary>
        virtual public ServiceResponseCollection<GetConversationItemsResponse> GetConversationItems(IEnumerable<ConversationRequest> conversations, PropertySet propertySet, IEnumerable<FolderId> foldersToIgnore, ConversationSortOrder? sortOrder, MailboxSearchLocation? mailboxScope)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Returns the wrapper results type; the four-argument overload adds AvailabilityOptions.
        /// </summary>
        virtual public GetUserAvailabilityResultsBase GetUserAvailability(IEnumerable<AttendeeInfo> attendees, TimeWindow timeWindow, AvailabilityData requestedData)
        {
            throw new NotImplementedException();
        }

        virtual public GetUserAvailabilityResultsBase GetUserAvailability(IEnumerable<AttendeeInfo> attendees, TimeWindow timeWindow, AvailabilityData requestedData, AvailabilityOptions options)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Read half of the out-of-office pair; SetUserOofSettings writes an OofSettings and also
        /// takes an SMTP address.
        /// </summary>
        virtual public OofSettings GetUserOofSettings(string smtpAddress)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Takes native Item objects, as CreateItems does, and returns one ServiceResponse
        /// collection for the batch.
        /// </summary>
        virtual public ServiceResponseCollection<ServiceResponse> LoadPropertiesForItems(IEnumerable<Item> items, PropertySet propertySet)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Follows CopyItems: a two-argument form and a form with returnNewItemIds, overridden
        /// separately.
        /// </summary>
        virtual public ServiceResponseCollection<MoveCopyItemResponse> MoveItems(IEnumerable<ItemId> itemIds, FolderId destinationFolderId)
        {
            throw new NotImplementedException();
        }

        virtual public ServiceResponseCollection<MoveCopyItemResponse> MoveItems(IEnumerable<ItemId> itemIds, FolderId destinationFolderId, bool returnNewItemIds)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// contextFolderId and destinationFolderId are both FolderId values; this member has no
        /// WellKnownFolderName variant.
        /// </summary>
        virtual public ServiceResponseCollection<ServiceResponse> MoveItemsInConversations(IEnumerable<KeyValuePair<ConversationId, DateTime?>> idLastSyncTimePairs, FolderId contextFolderId, FolderId destinationFolderId)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Removal takes UserId values only, unlike AddDelegates and UpdateDelegates, which take
        /// DelegateUser objects.
        /// </summary>
        virtual public Collection<DelegateUserResponse> RemoveDelegates(Mailbox mailbox, IEnumerable<UserId> userIds)
        {
            throw new NotImplementedException();
        }

        virtual public Collection<DelegateUserResponse> RemoveDelegates(Mailbox mailbox, params UserId[] userIds)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Five overloads, all returning NameResolutionCollectionBase; they add folder scope,
        /// search location, contact details and a contact PropertySet step by step.
        /// </summary>
        virtual public NameResolutionCollectionBase ResolveName(string nameToResolve)
        {
            throw new NotImplementedException();
        }

        virtual public NameResolutionCollectionBase ResolveName(string nameToResolve, ResolveNameSearchLocation searchScope, bool returnContactDetails)
        {
            throw new NotImplementedException();
        }

        virtual public NameResolutionCollectionBase ResolveName(string nameToResolve, IEnumerable<FolderId> parentFolderIds, ResolveNameSearchLocation searchScope, bool returnContactDetails)
        {
            throw new NotImplementedException();
        }

        virtual public NameResolutionCollectionBase ResolveName(string nameToResolve, IEnumerable<FolderId> parentFolderIds, ResolveNameSearchLocation searchScope, bool returnContactDetails, PropertySet contactDataPropertySet)
        {
            throw new NotImplementedException();
        }

        virtual public NameResolutionCollectionBase ResolveName(string nameToResolve, ResolveNameSearchLocation searchScope, bool returnContactDetails, PropertySet contactDataPropertySet)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The four-argument form adds suppressReadReceipts and is otherwise identical.
        /// </summary>
        virtual public ServiceResponseCollection<ServiceResponse> SetReadStateForItemsInConversations(IEnumerable<KeyValuePair<ConversationId, DateTime?>> idLastSyncTimePairs, FolderId contextFolderId, bool isRead)
        {
            throw new NotImplementedException();
        }

        virtual public ServiceResponseCollection<ServiceResponse> SetReadStateForItemsInConversations(IEnumerable<KeyValuePair<ConversationId, DateTime?>> idLastSyncTimePairs, FolderId contextFolderId, bool isRead, bool suppressReadReceipts)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// retentionPolicyTagId is nullable, so a call can carry no tag id.
        /// </summary>
        virtual public ServiceResponseCollection<ServiceResponse> SetRetentionPolicyForItemsInConversations(IEnumerable<KeyValuePair<ConversationId, DateTime?>> idLastSyncTimePairs, FolderId contextFolderId, RetentionType retentionPolicyType, Guid? retentionPolicyTagId)
        {
            throw new NotImplementedException();
        }

        virtual public ServiceResponseCollection<ServiceResponse> SetFlagStatusForItemsInConversations(IEnumerable<KeyValuePair<ConversationId, DateTime?>> idLastSyncTimePairs, FolderId contextFolderId, Flag flagStatus)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Write half of the out-of-office pair; it returns nothing, so an override can signal
        /// failure only by throwing.
        /// </summary>
        virtual public void SetUserOofSettings(string smtpAddress, OofSettings oofSettings)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Declared as DateTime?, so an override may return null.
        /// </summary>
        virtual public DateTime? GetPasswordExpirationDate(string mailboxSmtpAddress)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The synchronous pull forms return PullSubscription directly; each Begin form, for a
        /// folder list or for all folders, is completed by EndSubscribeToPullNotifications with the
        /// IAsyncResult that Begin call returned.
        /// </summary>
        virtual public PullSubscription SubscribeToPullNotifications(IEnumerable<FolderId> folderIds, int timeout, string watermark, params EventType[] eventTypes)
        {
            throw new NotImplementedException();
        }

        virtual public IAsyncResult BeginSubscribeToPullNotifications(AsyncCallback callback, object state, IEnumerable<FolderId> folderIds, int timeout, string watermark, params EventType[] eventTypes)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// All-folders pull form; it drops the folder list but keeps the timeout, watermark and
        /// event types.
        /// </summary>
        virtual public PullSubscription SubscribeToPullNotificationsOnAllFolders(int timeout, string watermark, params EventType[] eventTypes)
        {
            throw new NotImplementedException();
        }

        virtual public IAsyncResult BeginSubscribeToPullNotificationsOnAllFolders(AsyncCallback callback, object state, int timeout, string watermark, params EventType[] eventTypes)
        {
            throw new NotImplementedException();
        }

        virtual public PullSubscription EndSubscribeToPullNotifications(IAsyncResult asyncResult)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Push forms come with and without callerData; all four Begin variants, for a folder list
        /// or for all folders, finish through EndSubscribeToPushNotifications.
        /// </summary>
        virtual public PushSubscription SubscribeToPushNotifications(IEnumerable<FolderId> folderIds, Uri url, int frequency, string watermark, params EventType[] eventTypes)
        {
            throw new NotImplementedException();
        }

        virtual public IAsyncResult BeginSubscribeToPushNotifications(AsyncCallback callback, object state, IEnumerable<FolderId> folderIds, Uri url, int frequency, string watermark, params EventType[] eventTypes)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The callerData overload is distinct from the one above; both take a Uri endpoint and an
        /// int frequency.
        /// </summary>
        virtual public PushSubscription SubscribeToPushNotifications(IEnumerable<FolderId> folderIds, Uri url, int frequency, string watermark, string callerData, params EventType[] eventTypes)
        {
            throw new NotImplementedException();
        }

        virtual public IAsyncResult BeginSubscribeToPushNotifications(AsyncCallback callback, object state, IEnumerable<FolderId> folderIds, Uri url, int frequency, string watermark, string callerData, params EventType[] eventTypes)
        {
            throw new NotImplementedException();
        }

        virtual public PushSubscription SubscribeToPushNotificationsOnAllFolders(Uri url, int frequency, string watermark, params EventType[] eventTypes)
        {
            throw new NotImplementedException();
        }

        virtual public IAsyncResult BeginSubscribeToPushNotificationsOnAllFolders(AsyncCallback callback, object state, Uri url, int frequency, string watermark, params EventType[] eventTypes)
        {
            throw new NotImplementedException();
        }

        virtual public PushSubscription SubscribeToPushNotificationsOnAllFolders(Uri url, int frequency, string watermark, string callerData, params EventType[] eventTypes)
        {
            throw new NotImplementedException();
        }

        virtual public IAsyncResult BeginSubscribeToPushNotificationsOnAllFolders(AsyncCallback callback, object state, Uri url, int frequency, string watermark, string callerData, params EventType[] eventTypes)
        {
            throw new NotImplementedException();
        }

        virtual public PushSubscription EndSubscribeToPushNotifications(IAsyncResult asyncResult)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Both team-mailbox members identify the mailbox by EmailAddress.
        /// </summary>
        virtual public void SetTeamMailbox(EmailAddress emailAddress, Uri sharePointSiteUrl, TeamMailboxLifecycleState state)
        {
            throw new NotImplementedException();
        }

        virtual public void UnpinTeamMailbox(EmailAddress emailAddress)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Streaming members return StreamingSubscriptionBase, the wrapper type, unlike the pull
        /// and push members, which return native subscriptions.
        /// </summary>
        virtual public StreamingSubscriptionBase SubscribeToStreamingNotifications(IEnumerable<FolderId> folderIds, params EventType[] eventTypes)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Begin form of the folder-list streaming subscription;
        /// EndSubscribeToStreamingNotifications finishes it.
        /// </summary>
        virtual public IAsyncResult BeginSubscribeToStreamingNotifications(AsyncCallback callback, object state, IEnumerable<FolderId> folderIds, params EventType[] eventTypes)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The all-folders form takes only event types; the folder-list form above adds the
        /// FolderId sequence.
        /// </summary>
        virtual public StreamingSubscriptionBase SubscribeToStreamingNotificationsOnAllFolders(params EventType[] eventTypes)
        {
            throw new NotImplementedException();
        }

        virtual public IAsyncResult BeginSubscribeToStreamingNotificationsOnAllFolders(AsyncCallback callback, object state, params EventType[] eventTypes)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Completes either streaming Begin call; pass back the IAsyncResult that call returned.
        /// </summary>
        virtual public StreamingSubscriptionBase EndSubscribeToStreamingNotifications(IAsyncResult asyncResult)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Folder-hierarchy sync returns the native ChangeCollection&lt;FolderChange&gt;;
        /// ChangeCollectionWrapper wraps only item changes, so folder changes have no wrapped form.
        /// </summary>
        virtual public ChangeCollection<FolderChange> SyncFolderHierarchy(PropertySet propertySet, string syncState)
        {
            throw new NotImplementedException();
        }

        virtual public IAsyncResult BeginSyncFolderHierarchy(AsyncCallback callback, object state, PropertySet propertySet, string syncState)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Adds a starting FolderId; the shorter form has no folder argument.
        /// </summary>
        virtual public ChangeCollection<FolderChange> SyncFolderHierarchy(FolderId syncFolderId, PropertySet propertySet, string syncState)
        {
            throw new NotImplementedException();
        }

        virtual public IAsyncResult BeginSyncFolderHierarchy(AsyncCallback callback, object state, FolderId syncFolderId, PropertySet propertySet, string syncState)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Completes both BeginSyncFolderHierarchy overloads.
        /// </summary>
        virtual public ChangeCollection<FolderChange> EndSyncFolderHierarchy(IAsyncResult asyncResult)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Returns the wrapped ChangeCollectionBase. To read everything, pass the previous result's
        /// SyncState as syncState and call again while MoreChangesAvailable is true;
        /// maxChangesReturned caps each batch.
        /// </summary>
        virtual public ChangeCollectionBase<ItemChangeBase> SyncFolderItems(FolderId syncFolderId,PropertySet propertySet,IEnumerable<ItemId> ignoredItemIds,int maxChangesReturned,SyncFolderItemsScope syncScope,string syncState)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Asynchronous counterpart of the call above; EndSyncFolderItems finishes it and returns
        /// the same wrapped collection type.
        /// </summary>
        virtual public IAsyncResult BeginSyncFolderItems(AsyncCallback callback,object state,FolderId syncFolderId,PropertySet propertySet,IEnumerable<ItemId> ignoredItemIds,int maxChangesReturned,SyncFolderItemsScope syncScope,string syncState)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Completes a BeginSyncFolderItems call and returns the same wrapped type as the
        /// synchronous six-argument SyncFolderItems.
        /// </summary>
        virtual public ChangeCollectionBase<ItemChangeBase> EndSyncFolderItems(IAsyncResult asyncResult)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Shares the AddDelegates parameter list, including the nullable delivery scope.
        /// </summary>
        virtual public Collection<DelegateUserResponse> UpdateDelegates(Mailbox mailbox, MeetingRequestsDeliveryScope? meetingRequestsDeliveryScope, IEnumerable<DelegateUser> delegateUsers)
        {
            throw new NotImplementedException();
        }

        virtual public Collection<DelegateUserResponse> UpdateDelegates(Mailbox mailbox, MeetingRequestsDeliveryScope? meetingRequestsDeliveryScope, params DelegateUser[] delegateUsers)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The three-argument form names a mailbox by SMTP address; the two-argument form has no
        /// mailbox parameter.
        /// </summary>
        virtual public void UpdateInboxRules(IEnumerable<RuleOperation> operations, bool removeOutlookRuleBlob)
        {
            throw new NotImplementedException();
        }

        virtual public void UpdateInboxRules(IEnumerable<RuleOperation> operations, bool removeOutlookRuleBlob, string mailboxSmtpAddress)
        {
            throw new NotImplementedException();
        }

        virtual public GetDiscoverySearchConfigurationResponse GetDiscoverySearchConfiguration(string searchId, bool expandGroupMembership, bool inPlaceHoldConfigurationOnly)
        {
            throw new NotImplementedException();
        }

        virtual public GetSearchableMailboxesResponse GetSearchableMailboxes(string searchFilter, bool expandGroupMembership)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Three synchronous SearchMailboxes forms; the parameter-object form is the one with Begin
        /// and End counterparts.
        /// </summary>
        virtual public ServiceResponseCollection<SearchMailboxesResponse> SearchMailboxes(IEnumerable<MailboxQuery> mailboxQueries, SearchResultType resultType)
        {
            throw new NotImplementedException();
        }

        virtual public ServiceResponseCollection<SearchMailboxesResponse> SearchMailboxes(IEnumerable<MailboxQuery> mailboxQueries, SearchResultType resultType, string sortByProperty, SortDirection sortOrder, int pageSize, SearchPageDirection pageDirection, string pageItemReference)
        {
            throw new NotImplementedException();
        }

        virtual public ServiceResponseCollection<SearchMailboxesResponse> SearchMailboxes(SearchMailboxesParameters searchParameters)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Pair with EndSearchMailboxes, passing it the IAsyncResult returned here.
        /// </summary>
        virtual public IAsyncResult BeginSearchMailboxes(AsyncCallback callback, object state, SearchMailboxesParameters searchParameters)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Returns the same native collection type as the synchronous SearchMailboxes forms.
        /// </summary>
        virtual public ServiceResponseCollection<SearchMailboxesResponse> EndSearchMailboxes(IAsyncResult asyncResult)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Four SetHoldOnMailboxes forms: an explicit mailbox array, an in-place hold identity with
        /// or without an item hold period, or a parameter object.
        /// </summary>
        virtual public SetHoldOnMailboxesResponse SetHoldOnMailboxes(string holdId, HoldAction actionType, string query, string[] mailboxes)
        {
            throw new NotImplementedException();
        }

        virtual public SetHoldOnMailboxesResponse SetHoldOnMailboxes(string holdId, HoldAction actionType, string query, string inPlaceHoldIdentity)
        {
            throw new NotImplementedException();
        }

        virtual public SetHoldOnMailboxesResponse SetHoldOnMailboxes(SetHoldOnMailboxesParameters parameters)
        {
            throw new NotImplementedException();
        }

        virtual public SetHoldOnMailboxesResponse SetHoldOnMailboxes(string holdId, HoldAction actionType, string query, string inPlaceHoldIdentity, string itemHoldPeriod)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Reads a hold by the same kind of holdId string that SetHoldOnMailboxes takes.
        /// </summary>
        virtual public GetHoldOnMailboxesResponse GetHoldOnMailboxes(string holdId)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Non-indexable details come as a plain mailbox list, a paged form with nullable paging
        /// arguments, or a parameter object; only the parameter-object form has Begin and End.
        /// </summary>
        virtual public GetNonIndexableItemDetailsResponse GetNonIndexableItemDetails(string[] mailboxes)
        {
            throw new NotImplementedException();
        }

        virtual public GetNonIndexableItemDetailsResponse GetNonIndexableItemDetails(string[] mailboxes, int? pageSize, string pageItemReference, SearchPageDirection? pageDirection)
        {
            throw new NotImplementedException();
        }

        virtual public GetNonIndexableItemDetailsResponse GetNonIndexableItemDetails(GetNonIndexableItemDetailsParameters parameters)
        {
            throw new NotImplementedException();
        }

        virtual public IAsyncResult BeginGetNonIndexableItemDetails(AsyncCallback callback, object state, GetNonIndexableItemDetailsParameters parameters)
        {
            throw new NotImplementedException();
        }

        virtual public GetNonIndexableItemDetailsResponse EndGetNonIndexableItemDetails(IAsyncResult asyncResult)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Statistics follow the details pattern: a mailbox list or a parameter object, with Begin
        /// and End for the parameter-object form.
        /// </summary>
        virtual public GetNonIndexableItemStatisticsResponse GetNonIndexableItemStatistics(string[] mailboxes)
        {
            throw new NotImplementedException();
        }

        virtual public GetNonIndexableItemStatisticsResponse GetNonIndexableItemStatistics(GetNonIndexableItemStatisticsParameters parameters)
        {
            throw new NotImplementedException();
        }

        virtual public IAsyncResult BeginGetNonIndexableItemStatistics(AsyncCallback callback, object state, GetNonIndexableItemStatisticsParameters parameters)
        {
            throw new NotImplementedException();
        }

        virtual public GetNonIndexableItemStatisticsResponse EndGetNonIndexableItemStatistics(IAsyncResult asyncResult)
        {
            throw new NotImplementedException();
        }

        virtual public GetUserRetentionPolicyTagsResponse GetUserRetentionPolicyTags()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Token requests come as id and type pairs or as a prepared request array; both return the
        /// native response collection.
        /// </summary>
        virtual public ServiceResponseCollection<GetClientAccessTokenResponse> GetClientAccessToken(IEnumerable<KeyValuePair<string, ClientAccessTokenType>> idAndTypes)
        {
            throw new NotImplementedException();
        }

        virtual public ServiceResponseCollection<GetClientAccessTokenResponse> GetClientAccessToken(ClientAccessTokenRequest[] tokenRequests)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The parameterless form returns raw XmlDocument manifests; the versioned form below
        /// returns ClientApp objects instead.
        /// </summary>
        virtual public Collection<XmlDocument> GetAppManifests()
        {
            throw new NotImplementedException();
        }

        virtual public Collection<ClientApp> GetAppManifests(string apiVersionSupported, string schemaVersionSupported)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Reading and closing manifestStream are left to the override and the caller; nothing in
        /// this class touches the stream.
        /// </summary>
        virtual public void InstallApp(Stream manifestStream)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Uninstall and disable both identify the app by its id string; disable also takes a
        /// DisableReasonType.
        /// </summary>
        virtual public void UninstallApp(string id)
        {
            throw new NotImplementedException();
        }

        virtual public void DisableApp(string id, DisableReasonType disableReason)
        {
            throw new NotImplementedException();
        }

        virtual public string GetAppMarketplaceUrl()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Versioned form of GetAppMarketplaceUrl, taking the same two version strings as the
        /// versioned GetAppManifests.
        /// </summary>
        virtual public string GetAppMarketplaceUrl(string apiVersionSupported, string schemaVersionSupported)
        {
            throw new NotImplementedException();
        }

        virtual public GetClientExtensionResponse GetClientExtension(StringList requestedExtensionIds, bool shouldReturnEnabledOnly, bool isUserScope, string userId, StringList userEnabledExtensionIds, StringList userDisabledExtensionIds, bool isDebug)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Takes a concrete List rather than IEnumerable, so callers must build a
        /// List&lt;SetClientExtensionAction&gt;.
        /// </summary>
        virtual public void SetClientExtension(List<SetClientExtensionAction> actions)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Takes native Item objects, like CreateItems; the six-argument form adds
        /// suppressReadReceipts.
        /// </summary>
        virtual public ServiceResponseCollection<UpdateItemResponse> UpdateItems(IEnumerable<Item> items, FolderId savedItemsDestinationFolderId, ConflictResolutionMode conflictResolution, MessageDisposition? messageDisposition, SendInvitationsOrCancellationsMode? sendInvitationsOrCancellationsMode)
        {
            throw new NotImplementedException();
        }

        virtual public ServiceResponseCollection<UpdateItemResponse> UpdateItems(IEnumerable<Item> items, FolderId savedItemsDestinationFolderId, ConflictResolutionMode conflictResolution, MessageDisposition? messageDisposition, SendInvitationsOrCancellationsMode? sendInvitationsOrCancellationsMode, bool suppressReadReceipts)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Attachments can be named by Attachment objects or by id strings; both forms take an
        /// optional BodyType.
        /// </summary>
        virtual public ServiceResponseCollection<GetAttachmentResponse> GetAttachments(Attachment[] attachments, BodyType? bodyType, IEnumerable<PropertyDefinitionBase> additionalProperties)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Id-string form; it takes the same optional BodyType and additional properties.
        /// </summary>
        virtual public ServiceResponseCollection<GetAttachmentResponse> GetAttachments(string[] attachmentIds, BodyType? bodyType, IEnumerable<PropertyDefinitionBase> additionalProperties)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Begin half of the user-photo pair; EndGetUserPhoto completes it, and GetUserPhoto is the
        /// synchronous equivalent.
        /// </summary>
        virtual public IAsyncResult BeginGetUserPhoto(AsyncCallback callback, object state, string emailAddress, string userPhotoSize, string entityTag)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Group-mailbox push subscription; EndSubscribeToGroupPushNotifications completes it, and
        /// SubscribeToGroupPushNotifications is its synchronous form.
        /// </summary>
        virtual public IAsyncResult BeginSubscribeToGroupPushNotifications(AsyncCallback callback, object state, string groupMailboxSmtp, Uri url, int frequency, string watermark, string callerData, params EventType[] eventTypes)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Adds numberOfDays to the asynchronous sync; the synchronous numberOfDays overload
        /// returns the native ChangeCollection&lt;ItemChange&gt;, not the wrapped
        /// ChangeCollectionBase.
        /// </summary>
        virtual public IAsyncResult BeginSyncFolderItems(AsyncCallback callback, object state, FolderId syncFolderId, PropertySet propertySet, IEnumerable<ItemId> ignoredItemIds, int maxChangesReturned, int numberOfDays, SyncFolderItemsScope syncScope, string syncState)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Returns the native GetFolderResponse collection, unlike BindToItems, which returns a
        /// wrapper response type.
        /// </summary>
        virtual public ServiceResponseCollection<GetFolderResponse> BindToFolders(IEnumerable<FolderId> folderIds, PropertySet propertySet)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Item binding with an explicit anchorMailbox argument; the result is the native
        /// GetItemResponse collection.
        /// </summary>
        virtual public ServiceResponseCollection<GetItemResponse> BindToGroupItems(IEnumerable<ItemId> itemIds, PropertySet propertySet, string anchorMailbox)
        {
            throw new NotImplementedException();
        }

        virtual public GetUserPhotoResults EndGetUserPhoto(IAsyncResult asyncResult)
        {
            throw new NotImplementedException();
        }

        virtual public PushSubscription EndSubscribeToGroupPushNotifications(IAsyncResult asyncResult)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Returns a concrete Collection&lt;Conversation&gt;, while FindConversation returns an
        /// ICollection or FindConversationResults.
        /// </summary>
        virtual public Collection<Conversation> FindGroupConversation(ViewBase view, FolderId folderId, string anchorMailbox)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The FindPeople return type depends on queryString: without it, a FindPeopleResultsBase;
        /// with it, an ICollection&lt;PersonaBase&gt;.
        /// </summary>
        virtual public FindPeopleResultsBase FindPeople(FolderId folderId, SearchFilter searchFilter, ViewBase view)
        {
            throw new NotImplementedException();
        }

        virtual public ICollection<PersonaBase> FindPeople(FolderId folderId, SearchFilter searchFilter, ViewBase view, string queryString)
        {
            throw new NotImplementedException();
        }

        virtual public FindPeopleResultsBase FindPeople(WellKnownFolderName folderName, SearchFilter searchFilter, ViewBase view)
        {
            throw new NotImplementedException();
        }

        virtual public ICollection<PersonaBase> FindPeople(WellKnownFolderName folderName, SearchFilter searchFilter, ViewBase view, string queryString)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Same parameters as the single-conversation GetConversationItems, plus an anchorMailbox
        /// string.
        /// </summary>
        virtual public ConversationResponse GetGroupConversationItems(ConversationId conversationId, PropertySet propertySet, string syncState, IEnumerable<FolderId> foldersToIgnore, ConversationSortOrder? sortOrder, string anchorMailbox)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Read half of the OME pair; SetOMEConfiguration takes the configuration as an XML string.
        /// </summary>
        virtual public GetOMEConfigurationResponse GetOMEConfiguration()
        {
            throw new NotImplementedException();
        }

        virtual public Collection<Person> GetPeopleInsights(IEnumerable<string> emailAddresses)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Read side for a group's unseen count; SetUnifiedGroupLastVisitedTime below takes the
        /// same address and timestamp parameters.
        /// </summary>
        virtual public int GetUnifiedGroupUnseenCount(string groupMailboxSmtpAddress, DateTime lastVisitedTimeUtc)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Synchronous form of the photo request; it takes the same three strings as
        /// BeginGetUserPhoto.
        /// </summary>
        virtual public GetUserPhotoResults GetUserPhoto(string emailAddress, string userPhotoSize, string entityTag)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The second overload adds userSmtpAddress; both return native UnifiedGroupsSet
        /// collections.
        /// </summary>
        virtual public Collection<Microsoft.Exchange.WebServices.Data.Groups.UnifiedGroupsSet> GetUserUnifiedGroups(IEnumerable<Microsoft.Exchange.WebServices.Data.Groups.RequestedUnifiedGroupsSet> requestedUnifiedGroupsSets)
        {
            throw new NotImplementedException();
        }

        virtual public Collection<Microsoft.Exchange.WebServices.Data.Groups.UnifiedGroupsSet> GetUserUnifiedGroups(IEnumerable<Microsoft.Exchange.WebServices.Data.Groups.RequestedUnifiedGroupsSet> requestedUnifiedGroupsSets, string userSmtpAddress)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// ConsentState lives in the library's Enumerations namespace, which has no using directive
        /// here, so the name is fully qualified.
        /// </summary>
        virtual public void RegisterConsent(string id, Microsoft.Exchange.WebServices.Data.Enumerations.ConsentState state)
        {
            throw new NotImplementedException();
        }

        virtual public void SetOMEConfiguration(string xml)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Write side paired with GetUnifiedGroupUnseenCount; both take lastVisitedTimeUtc as a
        /// DateTime.
        /// </summary>
        virtual public void SetUnifiedGroupLastVisitedTime(string groupMailboxSmtpAddress, DateTime lastVisitedTimeUtc)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Synchronous group push subscription; it returns the native PushSubscription, like the
        /// other push members.
        /// </summary>
        virtual public PushSubscription SubscribeToGroupPushNotifications(string groupMailboxSmtp, Uri url, int frequency, string watermark, string callerData, params EventType[] eventTypes)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Synchronous numberOfDays variant; it returns the native
        /// ChangeCollection&lt;ItemChange&gt;, so its results are not wrapped like those of the
        /// six-argument SyncFolderItems.
        /// </summary>
        virtual public ChangeCollection<ItemChange> SyncFolderItems(FolderId syncFolderId, PropertySet propertySet, IEnumerable<ItemId> ignoredItemIds, int maxChangesReturned, int numberOfDays, SyncFolderItemsScope syncScope, string syncState)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Factory members hand out new objects as abstraction types, so callers can create
        /// messages, appointments and folders without constructing library classes.
        /// </summary>
        virtual public EmailMessageBase CreateEmailMessage()
        {
            throw new NotImplementedException();
        }

        virtual public AppointmentBase CreateAppointment()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Folder factory returning FolderBase, the same type BindFolder returns.
        /// </summary>
        virtual public FolderBase CreateFolder()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The only factory that takes an argument; the connection comes back as the wrapper base
        /// type.
        /// </summary>
        virtual public StreamingSubscriptionConnectionBase CreateStreamingSubscriptionConnection(int lifetime)
        {
            throw new NotImplementedException();
        }

        virtual public UserConfigurationBase CreateUserConfiguration()
        {
            throw new NotImplementedException();
        }

        virtual public string GetPrimarySmtpAddress(string email)
        {
            throw new NotImplementedException();
        }

        #endregion

        #region Bind

        /// <summary>
        /// Bind members are protected internal: code in this assembly or in a subclass can call
        /// them, but outside callers cannot. Each returns a base type, so bound items arrive as
        /// abstractions.
        /// </summary>
        protected internal virtual ItemBase Bind(ItemId id)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The PropertySet overload is separate, so overriding only the single-argument Bind leaves
        /// binds with a PropertySet throwing.
        /// </summary>
        protected internal virtual ItemBase Bind(ItemId id, PropertySet propertySet)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Typed appointment bind returning AppointmentBase; the next overload adds a PropertySet.
        /// </summary>
        protected internal virtual AppointmentBase BindAppointment(ItemId id)
        {
            throw new NotImplementedException();
        }

        protected internal virtual AppointmentBase BindAppointment(ItemId id, PropertySet propertySet)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Binds through the recurring master and an index instead of through the occurrence's own
        /// id.
        /// </summary>
        protected internal virtual AppointmentBase BindAppointmentToOccurrence(ItemId recurringMasterId, int occurenceIndex)
        {
            throw new NotImplementedException();
        }

        protected internal virtual AppointmentBase BindAppointmentToOccurrence(ItemId recurringMasterId, int occurenceIndex, PropertySet propertySet)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The reverse direction: given an occurrence id, binds its recurring master.
        /// </summary>
        protected internal virtual AppointmentBase BindAppointmentToRecurringMaster(ItemId occurrenceId)
        {
            throw new NotImplementedException();
        }

        protected internal virtual AppointmentBase BindAppointmentToRecurringMaster(ItemId occurrenceId, PropertySet propertySet)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Typed bind for messages; it returns EmailMessageBase rather than the general ItemBase
        /// that Bind returns.
        /// </summary>
        protected internal virtual EmailMessageBase BindEmailMessage(ItemId itemId)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Two-argument form of the typed message bind; its first parameter is named id while the
        /// overload above uses itemId, which matters only to callers using named arguments.
        /// </summary>
        protected internal virtual EmailMessageBase BindEmailMessage(ItemId id, PropertySet propertySet)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Four folder binds: by FolderId or by WellKnownFolderName, each with or without a
        /// PropertySet.
        /// </summary>
        protected internal virtual FolderBase BindFolder(FolderId id)
        {
            throw new NotImplementedException();
        }

        protected internal virtual FolderBase BindFolder(WellKnownFolderName name)
        {
            throw new NotImplementedException();
        }

        protected internal virtual FolderBase BindFolder(FolderId id, PropertySet propertySet)
        {
            throw new NotImplementedException();
        }

        protected internal virtual FolderBase BindFolder(WellKnownFolderName name, PropertySet propertySet)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Contacts bind only with an explicit PropertySet.
        /// </summary>
        protected internal virtual ContactBase BindContact(ItemId id, PropertySet propertySet)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Shares the name Bind with the item binds but is told apart by its string-and-folder
        /// signature; it returns a UserConfigurationBase.
        /// </summary>
        protected internal virtual UserConfigurationBase Bind(string name, FolderId parentFolderId, UserConfigurationProperties properties)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// WellKnownFolderName form of the user-configuration bind.
        /// </summary>
        protected internal virtual UserConfigurationBase Bind(string name, WellKnownFolderName parentFolderName, UserConfigurationProperties properties)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Persona binds return PersonaBase; the two overloads differ only by the PropertySet.
        /// </summary>
        protected internal virtual PersonaBase BindPersona(ItemId id, PropertySet propertySet)
        {
            throw new NotImplementedException();
        }

        protected internal virtual PersonaBase BindPersona(ItemId id)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
