using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Xml;
using System.Globalization;
using Microsoft.Exchange.WebServices.Autodiscover;
using Microsoft.Exchange.WebServices.Data;

namespace ExchangeWebServicesAbstractions
{
    public class ExchangeServiceWrapper : AbstractExchangeServiceWrapper
    {
        private ExchangeService _service;
    
        /// <summary>
        /// Gets the wrapped Exchange service.
        /// </summary>
        protected internal override ExchangeService Service { get { return _service; } }

        public ExchangeServiceWrapper(ExchangeService service)
        {
            SetExchangeService(service);
        }

        
        protected void SetExchangeService(ExchangeService service)
        {
            if (service == null) {
                throw new ArgumentNullException(nameof(service));
            }

            ITraceListener listener = null;
            if (_service != null)
                listener = _service.TraceListener;

            if (listener != null) {
                service.TraceListener = listener;
                service.TraceEnabled = _service.TraceEnabled;
            }

            _service = service;
        }

        public override event CustomXmlSerializationDelegate OnSerializeCustomSoapHeaders {
            add => _service.OnSerializeCustomSoapHeaders += value;
            remove => _service.OnSerializeCustomSoapHeaders -= value;
        }

        public override event ResponseHeadersCapturedHandler OnResponseHeadersCaptured {
            add => _service.OnResponseHeadersCaptured += value;
            remove => _service.OnResponseHeadersCaptured -= value;
        }

        /// <summary>
        ///     Gets or sets a value indicating whether the HTTP response from the Exchange server can be compressed using gzip
        ///     before it is sent to the client. Using gzip encoding optimizes network bandwidth but may cause an increase
        ///     in the CPU load on the client since it has to decompress the messages before passing them to the EWS Managed API.
        ///     By default the value of this property is set to <c>false</c>.
        /// </summary>
        public override bool AcceptGzipEncoding {
        	get => _service.AcceptGzipEncoding;
            set => _service.AcceptGzipEncoding = value;
        }

        /// <summary>
        ///     Gets or sets the client request id for the next request. This member is used in a debugging context and should
        ///     not be used in a production application. The ClientRequestId is used to correlate
        ///     EWS operations between the client and the server, through logging traces.
        /// </summary>
        public override string ClientRequestId {
        	get=> _service.ClientRequestId;
            set => _service.ClientRequestId = value;
        }

        /// <summary>
        ///     Gets o sets a value indicating whether the server should return the client request id in the response.
        ///     This member is used in a debugging context and should not be used in a production application.
        ///     By default the value of the property is set to <c>false</c>.
        /// </summary>
        public override bool ReturnClientRequestId 
        {
            get=> _service.ReturnClientRequestId;
            set => _service.ReturnClientRequestId = value;
        }
       
        
        /// <summary>
        ///     Gets or sets the name of the connection group bound to this service object.
        /// </summary>
        public override string ConnectionGroupName {
        	get => _service.ConnectionGroupName;
            set => _service.ConnectionGroupName = value;
        }

        /// <summary>
        ///     Gets or sets cookies used in communicated with Exchange Web Services.
        /// </summary>
        public override CookieContainer CookieContainer {
        	get => _service.CookieContainer;
            set => _service.CookieContainer = value;
        }

        /// <summary>
        ///     Gets or sets credentials used when authenticating with Exchange Web Services.
        /// </summary>
        public override ExchangeCredentials Credentials {
        	get => _service.Credentials;
            set => _service.Credentials = value;
        }

        /// <summary>
        /// Gets the HTTP headers of the last EWS HTTP request.
        /// </summary>
        public override IDictionary<string, string> HttpHeaders => _service.HttpHeaders;

        /// <summary>
        ///     Gets the HTTP response headers of the last EWS HTTP request.
        /// </summary>
        public override IDictionary<string, string> HttpResponseHeaders => _service.HttpResponseHeaders;

        /// <summary>
        ///     Gets or sets a value indicating whether connections are kept alive.
        /// </summary>
        public override bool KeepAlive{
        	get => _service.KeepAlive;
            set => _service.KeepAlive = value;
        }

        /// <summary>
        ///     Gets or sets a value indicating whether Web requrests to Exchange Web Services should be pre-authenticated by the
        ///     <see cref="ExchangeService">ExchangeService</see>.
        /// </summary>
        public override bool PreAuthenticate {
        	get => _service.PreAuthenticate;
            set => _service.PreAuthenticate = value;
        }

        /// <summary>
        ///     Gets the requested server version of the wrapped service.
        /// </summary>
        public override ExchangeVersion RequestedServerVersion => _service.RequestedServerVersion;

        /// <summary>
        ///     Gets or sets a value indicating whether to send client latency metrics.
        /// </summary>
        public override bool SendClientLatencies {
        	get => _service.SendClientLatencies;
            set => _service.SendClientLatencies = value;
        }

        /// <summary>
        ///     Gets information about the Exchange server that was
        ///     last used by this <see cref="ExchangeService">ExchangeService</see>.
        /// </summary>
        public override ExchangeServerInfo ServerInfo => _service.ServerInfo;

        /// <summary>
        ///     Gets or sets the time-out when requests to Exchange Web Services are made.
        /// </summary>
        public override int Timeout {
        	get => _service.Timeout;
            set => _service.Timeout = value;
        }

        /// <summary>
        ///     Gets or Sets a value indicating whether to emit trace information.
        /// </summary>
        public override bool TraceEnabled {
        	get => _service.TraceEnabled;
            set => _service.TraceEnabled = value;
        }

        /// <summary>
        ///     Gets or sets TraceFlags.
        /// </summary>
        public override TraceFlags TraceFlags {
        	get => _service.TraceFlags;
            set => _service.TraceFlags = value;
        }

        /// <summary>
        ///     Gets or sets ITraceListener.
        /// </summary>
        public override ITraceListener TraceListener {
        	get => _service.TraceListener;
            set => _service.TraceListener = value;
        }

        /// <summary>
        ///     Gets or sets a value indicating whether credentials are sent with HTTP requests.
        /// </summary>
        public override bool UseDefaultCredentials {
        	get => _service.UseDefaultCredentials;
            set => _service.UseDefaultCredentials = value;
        }

        /// <summary>
        ///     Gets or sets the content of the HTTP User-Agent header used in HTTP requests to Exchange Web Services.
        /// </summary>
        public override string UserAgent {
        	get => _service.UserAgent;
            set => _service.UserAgent = value;
        }

        /// <summary>
        ///     Gets or sets an IWebProxy interface that allows an application to configure how proxy servers are used to
        ///     connect to Exchange Web Services.
        /// </summary>
        public override IWebProxy WebProxy {
        	get => _service.WebProxy;
            set => _service.WebProxy = value;
        }

        public override bool EnableScpLookup {
            get => _service.EnableScpLookup;
            set => _service.EnableScpLookup = value;
        }

        public override bool TraceEnablePrettyPrinting {
            get => _service.TraceEnablePrettyPrinting;
            set => _service.TraceEnablePrettyPrinting = value;
        }

        public override IFileAttachmentContentHandler FileAttachmentContentHandler {
            get => _service.FileAttachmentContentHandler;
            set => _service.FileAttachmentContentHandler = value;
        }

        public override ImpersonatedUserId ImpersonatedUserId {
            get => _service.ImpersonatedUserId;
            set => _service.ImpersonatedUserId = value;
        }

        public override ManagementRoles ManagementRoles {
            get => _service.ManagementRoles;
            set => _service.ManagementRoles = value;
        }

        public override CultureInfo PreferredCulture {
            get => _service.PreferredCulture;
            set => _service.PreferredCulture = value;
        }

        public override DateTimePrecision DateTimePrecision {
            get => _service.DateTimePrecision;
            set => _service.DateTimePrecision = value;
        }
        
        public override TimeZoneInfo TimeZone => _service.TimeZone;

        public override UnifiedMessaging UnifiedMessaging => _service.UnifiedMessaging;

        public override Uri Url {
            get => _service.Url;
            set => _service.Url = value;
        }

        public override Collection<DelegateUserResponse> AddDelegates(
            Mailbox mailbox, 
            MeetingRequestsDeliveryScope? meetingRequestsDeliveryScope,
            IEnumerable<DelegateUser> delegateUsers)
        {
            return Execute(() => _service.AddDelegates(
                mailbox,
                meetingRequestsDeliveryScope, 
                delegateUsers)); 
        }

        public override Collection<DelegateUserResponse> AddDelegates(Mailbox mailbox, MeetingRequestsDeliveryScope? meetingRequestsDeliveryScope, params DelegateUser[] delegateUsers)
        {
            return Execute(() =>_service.AddDelegates(
                mailbox,
                meetingRequestsDeliveryScope,
                delegateUsers));
        }

        public override void AutodiscoverUrl(string emailAddress) { Execute(() => _service.AutodiscoverUrl(emailAddress)); }

        public override void AutodiscoverUrl(string emailAddress, AutodiscoverRedirectionUrlValidationCallback validateRedirectionUrlCallback) { Execute(() => _service.AutodiscoverUrl(emailAddress, validateRedirectionUrlCallback)); }

        public override ServiceResponseCollectionBase<GetItemResponseBase> BindToItems(IEnumerable<ItemId> itemIds, PropertySet propertySet) { 
            return new ServiceResponseCollectionWrapper<GetItemResponseBase,GetItemResponse>(Execute(() =>_service.BindToItems(itemIds, propertySet)),this); }

        public override AlternateIdBase ConvertId(AlternateIdBase id, IdFormat destinationFormat) { return Execute(()=> _service.ConvertId(id, destinationFormat)); }

        public override ServiceResponseCollection<ConvertIdResponse> ConvertIds(IEnumerable<AlternateIdBase> ids, IdFormat destinationFormat) { return Execute(()=> _service.ConvertIds(ids, destinationFormat)); }

        public override ServiceResponseCollection<MoveCopyItemResponse> CopyItems(IEnumerable<ItemId> itemIds, FolderId destinationFolderId) { return Execute(()=> _service.CopyItems(itemIds, destinationFolderId)); }

        public override ServiceResponseCollection<MoveCopyItemResponse> CopyItems(IEnumerable<ItemId> itemIds, FolderId destinationFolderId, bool returnNewItemIds) { return Execute(()=> _service.CopyItems(itemIds, destinationFolderId, returnNewItemIds)); }

        public override ServiceResponseCollection<ServiceResponse> CopyItemsInConversations(IEnumerable<KeyValuePair<ConversationId, DateTime?>> idLastSyncTimePairs, FolderId contextFolderId, FolderId destinationFolderId) { return Execute(()=> _service.CopyItemsInConversations(idLastSyncTimePairs, contextFolderId, destinationFolderId)); }

        public override ServiceResponseCollection<ServiceResponse> CreateItems(IEnumerable<Item> items, FolderId parentFolderId, MessageDisposition? messageDisposition, SendInvitationsMode? sendInvitationsMode) { return Execute(()=> _service.CreateItems(items, parentFolderId, messageDisposition, sendInvitationsMode)); }

        public override ServiceResponseCollection<ServiceResponse> DeleteItems(IEnumerable<ItemId> itemIds, DeleteMode deleteMode, SendCancellationsMode? sendCancellationsMode, AffectedTaskOccurrence? affectedTaskOccurrences) { return Execute(()=> _service.DeleteItems(itemIds, deleteMode, sendCancellationsMode, affectedTaskOccurrences)); }

        public override ServiceResponseCollection<ServiceResponse> DeleteItems(IEnumerable<ItemId> itemIds, DeleteMode deleteMode, SendCancellationsMode? sendCancellationsMode, AffectedTaskOccurrence? affectedTaskOccurrences, bool suppressReadReceipt) { return Execute(()=> _service.DeleteItems(itemIds, deleteMode, sendCancellationsMode, affectedTaskOccurrences, suppressReadReceipt)); }

        public override ServiceResponseCollection<ServiceResponse> DeleteItemsInConversations(IEnumerable<KeyValuePair<ConversationId, DateTime?>> idLastSyncTimePairs, FolderId contextFolderId, DeleteMode deleteMode) { return Execute(()=> _service.DeleteItemsInConversations(idLastSyncTimePairs, contextFolderId, deleteMode)); }

        public override ServiceResponseCollection<MarkAsJunkResponse> MarkAsJunk(IEnumerable<ItemId> itemIds, bool isJunk, bool moveItem) { return Execute(()=> _service.MarkAsJunk(itemIds, isJunk, moveItem)); }

        public override ServiceResponseCollection<ServiceResponse> DisableAlwaysCategorizeItemsInConversations(IEnumerable<ConversationId> conversationId, bool processSynchronously) { return Execute(()=> _service.DisableAlwaysCategorizeItemsInConversations(conversationId, processSynchronously)); }

        public override ServiceResponseCollection<ServiceResponse> DisableAlwaysDeleteItemsInConversations(IEnumerable<ConversationId> conversationId, bool processSynchronously) { return Execute(()=> _service.DisableAlwaysDeleteItemsInConversations(conversationId, processSynchronously)); }

        public override ServiceResponseCollection<ServiceResponse> DisableAlwaysMoveItemsInConversations(IEnumerable<ConversationId> conversationIds, bool processSynchronously) { return Execute(()=> _service.DisableAlwaysMoveItemsInConversations(conversationIds, processSynchronously)); }

        public override ServiceResponseCollection<ServiceResponse> EnableAlwaysCategorizeItemsInConversations(IEnumerable<ConversationId> conversationId, IEnumerable<string> categories, bool processSynchronously) { return Execute(()=> _service.EnableAlwaysCategorizeItemsInConversations(conversationId, categories, processSynchronously)); }

        public override ServiceResponseCollection<ServiceResponse> EnableAlwaysDeleteItemsInConversations(IEnumerable<ConversationId> conversationId, bool processSynchronously) { return Execute(()=> _service.EnableAlwaysDeleteItemsInConversations(conversationId, processSynchronously)); }

        public override ServiceResponseCollection<ServiceResponse> EnableAlwaysMoveItemsInConversations(IEnumerable<ConversationId> conversationId, FolderId destinationFolderId, bool processSynchronously) { return Execute(()=> _service.EnableAlwaysMoveItemsInConversations(conversationId, destinationFolderId, processSynchronously)); }

        public override ExpandGroupResults ExpandGroup(EmailAddress emailAddress) { return Execute(()=> _service.ExpandGroup(emailAddress)); }

        public override ExpandGroupResults ExpandGroup(ItemId groupId) { return Execute(()=> _service.ExpandGroup(groupId)); }

        public override ExpandGroupResults ExpandGroup(string smtpAddress) { return Execute(()=> _service.ExpandGroup(smtpAddress)); }

        public override ExpandGroupResults ExpandGroup(string address, string routingType) { return Execute(()=> _service.ExpandGroup(address, routingType)); }
      
        public override FindItemsResultsBase<AppointmentBase> FindAppointments(FolderId parentFolderId, CalendarView calendarView) { return new FindItemsResultsWrapper<AppointmentBase, Appointment>(Execute(()=> _service.FindAppointments(parentFolderId, calendarView)),this); }

        public override FindItemsResultsBase<AppointmentBase> FindAppointments(WellKnownFolderName parentFolderName, CalendarView calendarView) { return new FindItemsResultsWrapper<AppointmentBase,Appointment>(Execute(()=> _service.FindAppointments(parentFolderName, calendarView)),this); }

        public override ICollection<Conversation> FindConversation(ConversationIndexedItemView view, FolderId folderId) { return Execute(()=> _service.FindConversation(view, folderId)); }

        public override FindFoldersResultsBase FindFolders(FolderId parentFolderId, FolderView view) { return new FindFoldersResultsWrapper(Execute(()=> _service.FindFolders(parentFolderId, view)),this); }

        public override FindFoldersResultsBase FindFolders(WellKnownFolderName parentFolderName, FolderView view) { return new FindFoldersResultsWrapper(Execute(()=> _service.FindFolders(parentFolderName, view)),this); }

        public override FindFoldersResultsBase FindFolders(FolderId parentFolderId, SearchFilter searchFilter, FolderView view) { return new FindFoldersResultsWrapper(Execute(()=> _service.FindFolders(parentFolderId, searchFilter, view)),this); }

        public override FindFoldersResultsBase FindFolders(WellKnownFolderName parentFolderName, SearchFilter searchFilter, FolderView view) { return new FindFoldersResultsWrapper(Execute(()=> _service.FindFolders(parentFolderName, searchFilter, view)),this); }

        public override ServiceResponseCollection<ArchiveItemResponse> ArchiveItems(IEnumerable<ItemId> itemIds, FolderId sourceFolderId) { return Execute(()=> _service.ArchiveItems(itemIds, sourceFolderId)); }

        public override FindItemsResultsBase<ItemBase> FindItems(FolderId parentFolderId, string queryString, bool returnHighlightTerms, ViewBase view) { return new FindItemsResultsWrapper<ItemBase, Item>(Execute(()=> _service.FindItems(parentFolderId, queryString, returnHighlightTerms, view)),this); }

        public override FindItemsResultsBase<ItemBase> FindItems(FolderId parentFolderId, string queryString, bool returnHighlightTerms, ViewBase view, Grouping groupBy) { return new GroupedFindItemsResultsWrapper<ItemBase, Item>(Execute(()=> _service.FindItems(parentFolderId, queryString, returnHighlightTerms, view, groupBy)),this); }

        public override FindItemsResultsBase<ItemBase> FindItems(FolderId parentFolderId, ViewBase view) { return new FindItemsResultsWrapper<ItemBase, Item>(Execute(()=> _service.FindItems(parentFolderId, view)),this); }

        public override FindItemsResultsBase<ItemBase> FindItems(WellKnownFolderName parentFolderName, ViewBase view) { return new FindItemsResultsWrapper<ItemBase, Item>(Execute(()=> _service.FindItems(parentFolderName, view)),this); }

        public override GroupedFindItemsResultsBase<ItemBase> FindItems(FolderId parentFolderId, ViewBase view, Grouping groupBy) { return new GroupedFindItemsResultsWrapper<ItemBase, Item>(Execute(()=> _service.FindItems(parentFolderId, view, groupBy)),this); }

        public override FindItemsResultsBase<ItemBase> FindItems(FolderId parentFolderId, SearchFilter searchFilter, ViewBase view) { return new FindItemsResultsWrapper<ItemBase, Item>(Execute(()=> _service.FindItems(parentFolderId, searchFilter, view)),this); }

        public override FindItemsResultsBase<ItemBase> FindItems(FolderId parentFolderId, string queryString, ViewBase view) { return new FindItemsResultsWrapper<ItemBase, Item>(Execute(()=> _service.FindItems(parentFolderId, queryString, view)),this); }

        public override FindItemsResultsBase<ItemBase> FindItems(WellKnownFolderName parentFolderName, SearchFilter searchFilter, ViewBase view) { return new FindItemsResultsWrapper<ItemBase, Item>(Execute(()=> _service.FindItems(parentFolderName, searchFilter, view)),this); }

        public override FindItemsResultsBase<ItemBase> FindItems(WellKnownFolderName parentFolderName, string queryString, ViewBase view) { return new FindItemsResultsWrapper<ItemBase, Item>(Execute(()=> _service.FindItems(parentFolderName, queryString, view)),this); }

        public override GroupedFindItemsResultsBase<ItemBase> FindItems(FolderId parentFolderId, SearchFilter searchFilter, ViewBase view, Grouping groupBy) { return new GroupedFindItemsResultsWrapper<ItemBase, Item>(Execute(()=> _service.FindItems(parentFolderId, searchFilter, view, groupBy)),this); }

        public override GroupedFindItemsResultsBase<ItemBase> FindItems(FolderId parentFolderId, string queryString, ViewBase view, Grouping groupBy) { return new GroupedFindItemsResultsWrapper<ItemBase, Item>(Execute(()=> _service.FindItems(parentFolderId, queryString, view, groupBy)),this); }

        public override GroupedFindItemsResultsBase<ItemBase> FindItems(WellKnownFolderName parentFolderName, SearchFilter searchFilter, ViewBase view, Grouping groupBy) { return new GroupedFindItemsResultsWrapper<ItemBase,Item>(Execute(()=> _service.FindItems(parentFolderName, searchFilter, view, groupBy)),this); }

        public override GroupedFindItemsResultsBase<ItemBase> FindItems(WellKnownFolderName parentFolderName, string queryString, ViewBase view, Grouping groupBy) { return new GroupedFindItemsResultsWrapper<ItemBase,Item>(Execute(()=> _service.FindItems(parentFolderName, queryString, view, groupBy)),this); }

        public override DelegateInformation GetDelegates(Mailbox mailbox, bool includePermissions, IEnumerable<UserId> userIds) { return Execute(()=> _service.GetDelegates(mailbox, includePermissions, userIds)); }

        public override DelegateInformation GetDelegates(Mailbox mailbox, bool includePermissions, params UserId[] userIds) { return Execute(()=> _service.GetDelegates(mailbox, includePermissions, userIds)); }

        public override RuleCollection GetInboxRules() { return Execute(()=> _service.GetInboxRules()); }

        public override RuleCollection GetInboxRules(string mailboxSmtpAddress) { return Execute(()=> _service.GetInboxRules(mailboxSmtpAddress)); }

        public override EmailAddressCollection GetRoomLists() { return Execute(()=> _service.GetRoomLists()); }

        public override Collection<EmailAddress> GetRooms(EmailAddress emailAddress) { return Execute(()=> _service.GetRooms(emailAddress)); }

        #region Legacy

        public override ICollection<Conversation> FindConversation(ViewBase view, FolderId folderId) { return Execute(()=> _service.FindConversation(view, folderId)); }

        public override ICollection<Conversation> FindConversation(ViewBase view, FolderId folderId, string queryString) { return Execute(()=> _service.FindConversation(view, folderId, queryString)); }

        public override FindConversationResults FindConversation(ViewBase view, FolderId folderId, string queryString, bool returnHighlightTerms) { return Execute(()=> _service.FindConversation(view, folderId, queryString, returnHighlightTerms)); }

        public override FindConversationResults FindConversation(ViewBase view, FolderId folderId, string queryString, bool returnHighlightTerms, MailboxSearchLocation? mailboxScope) { return Execute(()=> _service.FindConversation(view, folderId, queryString, returnHighlightTerms, mailboxScope)); }

        public override ServiceResponseCollection<GetConversationItemsResponse> GetConversationItems(IEnumerable<ConversationRequest> conversations, PropertySet propertySet, IEnumerable<FolderId> foldersToIgnore, ConversationSortOrder? sortOrder) { return Execute(()=> _service.GetConversationItems(conversations, propertySet, foldersToIgnore, sortOrder)); }

        public override ConversationResponse GetConversationItems(ConversationId conversationId, PropertySet propertySet, string syncState, IEnumerable<FolderId> foldersToIgnore, ConversationSortOrder? sortOrder) { return Execute(()=> _service.GetConversationItems(conversationId, propertySet, syncState, foldersToIgnore, sortOrder)); }

        public override ServiceResponseCollection<GetConversationItemsResponse> GetConversationItems(IEnumerable<ConversationRequest> conversations, PropertySet propertySet, IEnumerable<FolderId> foldersToIgnore, ConversationSortOrder? sortOrder, MailboxSearchLocation? mailboxScope) { return Execute(()=> _service.GetConversationItems(conversations, propertySet, foldersToIgnore, sortOrder, mailboxScope)); }

        #endregion

        public override GetUserAvailabilityResultsBase GetUserAvailability(IEnumerable<AttendeeInfo> attendees, TimeWindow timeWindow, AvailabilityData requestedData) { return Execute(()=> new GetUserAvailabilityResultsWrapper(_service.GetUserAvailability(attendees, timeWindow, requestedData),this)); }

        public override GetUserAvailabilityResultsBase GetUserAvailability(IEnumerable<AttendeeInfo> attendees, TimeWindow timeWindow, AvailabilityData requestedData, AvailabilityOptions options) { return Execute(()=>new GetUserAvailabilityResultsWrapper(_service.GetUserAvailability(attendees, timeWindow, requestedData, options),this)); }

        public override OofSettings GetUserOofSettings(string smtpAddress) { return Execute(()=>_service.GetUserOofSettings(smtpAddress)); }

        public override ServiceResponseCollection<ServiceResponse> LoadPropertiesForItems(IEnumerable<Item> items, PropertySet propertySet) { return Execute(()=>_service.LoadPropertiesForItems(items, propertySet)); }

        public override ServiceResponseCollection<MoveCopyItemResponse> MoveItems(IEnumerable<ItemId> itemIds, FolderId destinationFolderId) { return Execute(()=>_service.MoveItems(itemIds, destinationFolderId)); }

        public override ServiceResponseCollection<MoveCopyItemResponse> MoveItems(IEnumerable<ItemId> itemIds, FolderId destinationFolderId, bool returnNewItemIds) { return Execute(()=> _service.MoveItems(itemIds, destinationFolderId, returnNewItemIds)); }

        public override ServiceResponseCollection<ServiceResponse> MoveItemsInConversations(IEnumerable<KeyValuePair<ConversationId, DateTime?>> idLastSyncTimePairs, FolderId contextFolderId, FolderId destinationFolderId) { 
            return Execute(()=> _service.MoveItemsInConversations(idLastSyncTimePairs, contextFolderId, destinationFolderId)); }

        public override Collection<DelegateUserResponse> RemoveDelegates(Mailbox mailbox, IEnumerable<UserId> userIds) { return Execute(()=> _service.RemoveDelegates(mailbox, userIds)); }

        public override Collection<DelegateUserResponse> RemoveDelegates(Mailbox mailbox, params UserId[] userIds) { return Execute(()=>_service.RemoveDelegates(mailbox, userIds)); }

        public override NameResolutionCollectionBase ResolveName(string nameToResolve) { return new NameResolutionCollectionWrapper(Execute(()=>_service.ResolveName(nameToResolve))); }

        public override NameResolutionCollectionBase ResolveName(string nameToResolve, ResolveNameSearchLocation searchScope, bool returnContactDetails) { return new NameResolutionCollectionWrapper(Execute(()=>_service.ResolveName(nameToResolve,searchScope, returnContactDetails))); }

        public override NameResolutionCollectionBase ResolveName(string nameToResolve, IEnumerable<FolderId> parentFolderIds, ResolveNameSearchLocation searchScope, bool returnContactDetails) { return new NameResolutionCollectionWrapper(Execute(()=>_service.ResolveName(nameToResolve, parentFolderIds, searchScope, returnContactDetails))); }

        public override NameResolutionCollectionBase ResolveName(string nameToResolve, IEnumerable<FolderId> parentFolderIds, ResolveNameSearchLocation searchScope, bool returnContactDetails, PropertySet contactDataPropertySet) { return new NameResolutionCollectionWrapper(Execute(()=>_service.ResolveName(nameToResolve, parentFolderIds, searchScope, returnContactDetails, contactDataPropertySet))); }

        public override NameResolutionCollectionBase ResolveName(string nameToResolve, ResolveNameSearchLocation searchScope, bool returnContactDetails, PropertySet contactDataPropertySet) { return new NameResolutionCollectionWrapper(Execute(()=>_service.ResolveName(nameToResolve, searchScope, returnContactDetails, contactDataPropertySet))); }

        public override ServiceResponseCollection<ServiceResponse> SetReadStateForItemsInConversations(IEnumerable<KeyValuePair<ConversationId, DateTime?>> idLastSyncTimePairs, FolderId contextFolderId, bool isRead) { return Execute(()=>_service.SetReadStateForItemsInConversations(idLastSyncTimePairs, contextFolderId, isRead)); }

        public override ServiceResponseCollection<ServiceResponse> SetReadStateForItemsInConversations(IEnumerable<KeyValuePair<ConversationId, DateTime?>> idLastSyncTimePairs, FolderId contextFolderId, bool isRead, bool suppressReadReceipts) { return Execute(()=>_service.SetReadStateForItemsInConversations(idLastSyncTimePairs, contextFolderId, isRead, suppressReadReceipts)); }

        public override ServiceResponseCollection<ServiceResponse> SetRetentionPolicyForItemsInConversations(IEnumerable<KeyValuePair<ConversationId, DateTime?>> idLastSyncTimePairs, FolderId contextFolderId, RetentionType retentionPolicyType, Guid? retentionPolicyTagId) { return Execute(()=>_service.SetRetentionPolicyForItemsInConversations(idLastSyncTimePairs, contextFolderId, retentionPolicyType, retentionPolicyTagId)); }

        public override ServiceResponseCollection<ServiceResponse> SetFlagStatusForItemsInConversations(IEnumerable<KeyValuePair<ConversationId, DateTime?>> idLastSyncTimePairs, FolderId contextFolderId, Flag flagStatus) { return Execute(()=>_service.SetFlagStatusForItemsInConversations(idLastSyncTimePairs, contextFolderId, flagStatus)); }
            
        public override void SetUserOofSettings(string smtpAddress, OofSettings oofSettings) { Execute(()=>_service.SetUserOofSettings(smtpAddress, oofSettings)); }

        public override DateTime? GetPasswordExpirationDate(string mailboxSmtpAddress) { return Execute(()=>_service.GetPasswordExpirationDate(mailboxSmtpAddress)); }

        public override PullSubscription SubscribeToPullNotifications(IEnumerable<FolderId> folderIds, int timeout, string watermark, params EventType[] eventTypes) { return Execute(()=>_service.SubscribeToPullNotifications(folderIds, timeout, watermark, eventTypes)); }

        public override IAsyncResult BeginSubscribeToPullNotifications(AsyncCallback callback, object state, IEnumerable<FolderId> folderIds, int timeout, string watermark, params EventType[] eventTypes) { return Execute(()=>_service.BeginSubscribeToPullNotifications(callback, state, folderIds, timeout, watermark, eventTypes)); }

        public override PullSubscription SubscribeToPullNotificationsOnAllFolders(int timeout, string watermark, params EventType[] eventTypes) { return Execute(()=>_service.SubscribeToPullNotificationsOnAllFolders(timeout, watermark, eventTypes)); }

        public override IAsyncResult BeginSubscribeToPullNotificationsOnAllFolders(AsyncCallback callback, object state, int timeout, string watermark, params EventType[] eventTypes) { return Execute(()=>_service.BeginSubscribeToPullNotificationsOnAllFolders(callback, state, timeout, watermark, eventTypes)); }

        public override PullSubscription EndSubscribeToPullNotifications(IAsyncResult asyncResult) { return Execute(()=>_service.EndSubscribeToPullNotifications(asyncResult)); }

        public override PushSubscription SubscribeToPushNotifications(IEnumerable<FolderId> folderIds, Uri url, int frequency, string watermark, params EventType[] eventTypes) { return Execute(()=>_service.SubscribeToPushNotifications(folderIds, url, frequency, watermark, eventTypes)); }

        public override IAsyncResult BeginSubscribeToPushNotifications(AsyncCallback callback, object state, IEnumerable<FolderId> folderIds, Uri url, int frequency, string watermark, params EventType[] eventTypes) { return Execute(()=>_service.BeginSubscribeToPushNotifications(callback, state, folderIds, url, frequency, watermark, eventTypes)); }

        public override PushSubscription SubscribeToPushNotifications(IEnumerable<FolderId> folderIds, Uri url, int frequency, string watermark, string callerData, params EventType[] eventTypes) { return Execute(()=>_service.SubscribeToPushNotifications(folderIds, url, frequency, watermark, callerData, eventTypes)); }

        public override IAsyncResult BeginSubscribeToPushNotifications(AsyncCallback callback, object state, IEnumerable<FolderId> folderIds, Uri url, int frequency, string watermark, string callerData, params EventType[] eventTypes) { return Execute(()=>_service.BeginSubscribeToPushNotifications(callback, state, folderIds, url, frequency, watermark, callerData, eventTypes)); }

        public override PushSubscription SubscribeToPushNotificationsOnAllFolders(Uri url, int frequency, string watermark, params EventType[] eventTypes) { return Execute(()=>_service.SubscribeToPushNotificationsOnAllFolders(url, frequency, watermark, eventTypes)); }

        public override IAsyncResult BeginSubscribeToPushNotificationsOnAllFolders(AsyncCallback callback, object state, Uri url, int frequency, string watermark, params EventType[] eventTypes) { return Execute(()=>_service.BeginSubscribeToPushNotificationsOnAllFolders(callback, state, url, frequency, watermark, eventTypes)); }

        public override PushSubscription SubscribeToPushNotificationsOnAllFolders(Uri url, int frequency, string watermark, string callerData, params EventType[] eventTypes) { return Execute(()=>_service.SubscribeToPushNotificationsOnAllFolders(url, frequency, watermark, callerData, eventTypes)); }

        public override IAsyncResult BeginSubscribeToPushNotificationsOnAllFolders(AsyncCallback callback, object state, Uri url, int frequency, string watermark, string callerData, params EventType[] eventTypes) { return Execute(()=>_service.BeginSubscribeToPushNotificationsOnAllFolders(callback, state, url, frequency, watermark, callerData, eventTypes)); }

        public override PushSubscription EndSubscribeToPushNotifications(IAsyncResult asyncResult) { return Execute(()=>_service.EndSubscribeToPushNotifications(asyncResult)); }

        public override void SetTeamMailbox(EmailAddress emailAddress, Uri sharePointSiteUrl, TeamMailboxLifecycleState state) { Execute(()=>_service.SetTeamMailbox(emailAddress, sharePointSiteUrl,state)); }

        public override void UnpinTeamMailbox(EmailAddress emailAddress) { Execute(()=>_service.UnpinTeamMailbox(emailAddress)); }

        public override StreamingSubscriptionBase SubscribeToStreamingNotifications(IEnumerable<FolderId> folderIds, params EventType[] eventTypes) { return new StreamingSubscriptionWrapper( Execute(()=>_service.SubscribeToStreamingNotifications(folderIds, eventTypes)), this); }

        public override IAsyncResult BeginSubscribeToStreamingNotifications(AsyncCallback callback, object state, IEnumerable<FolderId> folderIds, params EventType[] eventTypes) { return Execute(()=>_service.BeginSubscribeToStreamingNotifications(callback, state, folderIds, eventTypes)); }

        public override StreamingSubscriptionBase SubscribeToStreamingNotificationsOnAllFolders(params EventType[] eventTypes) { return new StreamingSubscriptionWrapper(Execute(()=>_service.SubscribeToStreamingNotificationsOnAllFolders(eventTypes)),this); }

        public override IAsyncResult BeginSubscribeToStreamingNotificationsOnAllFolders(AsyncCallback callback, object state, params EventType[] eventTypes) { return Execute(()=>_service.BeginSubscribeToStreamingNotificationsOnAllFolders(callback, state, eventTypes)); }

        public override StreamingSubscriptionBase EndSubscribeToStreamingNotifications(IAsyncResult asyncResult) { return new StreamingSubscriptionWrapper(Execute(()=>_service.EndSubscribeToStreamingNotifications(asyncResult)),this); }

        public override ChangeCollection<FolderChange> SyncFolderHierarchy(PropertySet propertySet, string syncState) { return Execute(()=>_service.SyncFolderHierarchy(propertySet, syncState)); }

        public override IAsyncResult BeginSyncFolderHierarchy(AsyncCallback callback, object state, PropertySet propertySet, string syncState) { return Execute(()=>_service.BeginSyncFolderHierarchy(callback, state, propertySet, syncState)); }

        public override ChangeCollection<FolderChange> SyncFolderHierarchy(FolderId syncFolderId, PropertySet propertySet, string syncState) { return Execute(()=>_service.SyncFolderHierarchy(syncFolderId, propertySet, syncState)); }

        public override IAsyncResult BeginSyncFolderHierarchy(AsyncCallback callback, object state, FolderId syncFolderId, PropertySet propertySet, string syncState) { return Execute(()=>_service.BeginSyncFolderHierarchy(callback, state, syncFolderId, propertySet, syncState)); }

        public override ChangeCollection<FolderChange> EndSyncFolderHierarchy(IAsyncResult asyncResult) { return Execute(()=>_service.EndSyncFolderHierarchy(asyncResult)); }

        public override ChangeCollectionBase<ItemChangeBase> SyncFolderItems(FolderId syncFolderId,PropertySet propertySet,IEnumerable<ItemId> ignoredItemIds,int maxChangesReturned,SyncFolderItemsScope syncScope,string syncState) { return new ChangeCollectionWrapper<ItemChangeBase,ItemChange>(Execute(()=>_service.SyncFolderItems(syncFolderId,propertySet,ignoredItemIds,maxChangesReturned,syncScope,syncState)),this); }

        public override IAsyncResult BeginSyncFolderItems(AsyncCallback callback,object state,FolderId syncFolderId,PropertySet propertySet,IEnumerable<ItemId> ignoredItemIds,int maxChangesReturned,SyncFolderItemsScope syncScope,string syncState) { return Execute(()=>_service.BeginSyncFolderItems(callback,state,syncFolderId,propertySet,ignoredItemIds,maxChangesReturned,syncScope,syncState)); }

        public override ChangeCollectionBase<ItemChangeBase> EndSyncFolderItems(IAsyncResult asyncResult) { return new ChangeCollectionWrapper<ItemChangeBase,ItemChange>(Execute(()=>_service.EndSyncFolderItems(asyncResult)),this); }

        public override Collection<DelegateUserResponse> UpdateDelegates(Mailbox mailbox, MeetingRequestsDeliveryScope? meetingRequestsDeliveryScope, IEnumerable<DelegateUser> delegateUsers) { return Execute(()=>_service.UpdateDelegates(mailbox, meetingRequestsDeliveryScope, delegateUsers)); }

        public override Collection<DelegateUserResponse> UpdateDelegates(Mailbox mailbox, MeetingRequestsDeliveryScope? meetingRequestsDeliveryScope, params DelegateUser[] delegateUsers) { return Execute(()=>_service.UpdateDelegates(mailbox, meetingRequestsDeliveryScope, delegateUsers)); }

        public override void UpdateInboxRules(IEnumerable<RuleOperation> operations, bool removeOutlookRuleBlob) { Execute(()=>_service.UpdateInboxRules(operations, removeOutlookRuleBlob)); }

        public override void UpdateInboxRules(IEnumerable<RuleOperation> operations, bool removeOutlookRuleBlob, string mailboxSmtpAddress) { Execute(()=>_service.UpdateInboxRules(operations, removeOutlookRuleBlob, mailboxSmtpAddress)); }

        public override GetDiscoverySearchConfigurationResponse GetDiscoverySearchConfiguration(string searchId, bool expandGroupMembership, bool inPlaceHoldConfigurationOnly) { return Execute(()=>_service.GetDiscoverySearchConfiguration(searchId, expandGroupMembership, inPlaceHoldConfigurationOnly)); }

        public override GetSearchableMailboxesResponse GetSearchableMailboxes(string searchFilter, bool expandGroupMembership) { return Execute(()=>_service.GetSearchableMailboxes(searchFilter, expandGroupMembership)); }

        public override ServiceResponseCollection<SearchMailboxesResponse> SearchMailboxes(IEnumerable<MailboxQuery> mailboxQueries, SearchResultType resultType) { return Execute(()=>_service.SearchMailboxes(mailboxQueries, resultType)); }

        public override ServiceResponseCollection<SearchMailboxesResponse> SearchMailboxes(IEnumerable<MailboxQuery> mailboxQueries, SearchResultType resultType, string sortByProperty, SortDirection sortOrder, int pageSize, SearchPageDirection pageDirection, string pageItemReference) { return Execute(()=>_service.SearchMailboxes(mailboxQueries, resultType, sortByProperty, sortOrder, pageSize, pageDirection, pageItemReference)); }

        public override ServiceResponseCollection<SearchMailboxesResponse> SearchMailboxes(SearchMailboxesParameters searchParameters) { return Execute(()=>_service.SearchMailboxes(searchParameters)); }

        public override IAsyncResult BeginSearchMailboxes(AsyncCallback callback, object state, SearchMailboxesParameters searchParameters) { return Execute(()=>_service.BeginSearchMailboxes(callback, state, searchParameters)); }

        public override ServiceResponseCollection<SearchMailboxesResponse> EndSearchMailboxes(IAsyncResult asyncResult) { return Execute(()=>_service.EndSearchMailboxes(asyncResult)); }

        public override SetHoldOnMailboxesResponse SetHoldOnMailboxes(string holdId, HoldAction actionType, string query, string[] mailboxes) { return Execute(()=>_service.SetHoldOnMailboxes(holdId, actionType, query, mailboxes)); }

        public override SetHoldOnMailboxesResponse SetHoldOnMailboxes(string holdId, HoldAction actionType, string query, string inPlaceHoldIdentity) { return Execute(()=>_service.SetHoldOnMailboxes(holdId, actionType, query, inPlaceHoldIdentity)); }

        public override SetHoldOnMailboxesResponse SetHoldOnMailboxes(SetHoldOnMailboxesParameters parameters) { return Execute(()=>_service.SetHoldOnMailboxes(parameters)); }

        public override SetHoldOnMailboxesResponse SetHoldOnMailboxes(string holdId, HoldAction actionType, string query, string inPlaceHoldIdentity, string itemHoldPeriod) { return Execute(()=>_service.SetHoldOnMailboxes(holdId, actionType, query, inPlaceHoldIdentity, itemHoldPeriod)); }

        public override GetHoldOnMailboxesResponse GetHoldOnMailboxes(string holdId) { return Execute(()=>_service.GetHoldOnMailboxes(holdId)); }

        public override GetNonIndexableItemDetailsResponse GetNonIndexableItemDetails(string[] mailboxes) { return Execute(()=>_service.GetNonIndexableItemDetails(mailboxes)); }

        public override GetNonIndexableItemDetailsResponse GetNonIndexableItemDetails(string[] mailboxes, int? pageSize, string pageItemReference, SearchPageDirection? pageDirection) { return Execute(()=>_service.GetNonIndexableItemDetails(mailboxes, pageSize, pageItemReference, pageDirection)); }

        public override GetNonIndexableItemDetailsResponse GetNonIndexableItemDetails(GetNonIndexableItemDetailsParameters parameters) { return Execute(()=>_service.GetNonIndexableItemDetails(parameters)); }

        public override IAsyncResult BeginGetNonIndexableItemDetails(AsyncCallback callback, object state, GetNonIndexableItemDetailsParameters parameters) { return Execute(()=>_service.BeginGetNonIndexableItemDetails(callback, state, parameters)); }

        public override GetNonIndexableItemDetailsResponse EndGetNonIndexableItemDetails(IAsyncResult asyncResult) { return Execute(()=>_service.EndGetNonIndexableItemDetails(asyncResult)); }

        public override GetNonIndexableItemStatisticsResponse GetNonIndexableItemStatistics(string[] mailboxes) { return Execute(()=>_service.GetNonIndexableItemStatistics(mailboxes)); }

        public override GetNonIndexableItemStatisticsResponse GetNonIndexableItemStatistics(GetNonIndexableItemStatisticsParameters parameters) { return Execute(()=>_service.GetNonIndexableItemStatistics(parameters)); }

        public override IAsyncResult BeginGetNonIndexableItemStatistics(AsyncCallback callback, object state, GetNonIndexableItemStatisticsParameters parameters) { return Execute(()=>_service.BeginGetNonIndexableItemStatistics(callback, state, parameters)); }

        public override GetNonIndexableItemStatisticsResponse EndGetNonIndexableItemStatistics(IAsyncResult asyncResult) { return Execute(()=>_service.EndGetNonIndexableItemStatistics(asyncResult)); }

        public override GetUserRetentionPolicyTagsResponse GetUserRetentionPolicyTags() { return Execute(()=>_service.GetUserRetentionPolicyTags()); }

        public override ServiceResponseCollection<GetClientAccessTokenResponse> GetClientAccessToken(IEnumerable<KeyValuePair<string, ClientAccessTokenType>> idAndTypes) { return Execute(()=>_service.GetClientAccessToken(idAndTypes)); }

        public override ServiceResponseCollection<GetClientAccessTokenResponse> GetClientAccessToken(ClientAccessTokenRequest[] tokenRequests) { return Execute(()=>_service.GetClientAccessToken(tokenRequests)); }

        public override Collection<XmlDocument> GetAppManifests() { return Execute(()=>_service.GetAppManifests()); }

        public override Collection<ClientApp> GetAppManifests(string apiVersionSupported, string schemaVersionSupported) { return Execute(()=>_service.GetAppManifests(apiVersionSupported, schemaVersionSupported)); }

        public override void InstallApp(Stream manifestStream) { Execute(()=>_service.InstallApp(manifestStream)); }

        public override void UninstallApp(string id) { Execute(()=>_service.UninstallApp(id)); }

        public override void DisableApp(string id, DisableReasonType disableReason) { Execute(()=>_service.DisableApp(id, disableReason)); }

        public override string GetAppMarketplaceUrl() { return Execute(()=>_service.GetAppMarketplaceUrl()); }

        public override string GetAppMarketplaceUrl(string apiVersionSupported, string schemaVersionSupported) { return Execute(()=>_service.GetAppMarketplaceUrl(apiVersionSupported, schemaVersionSupported)); }

        public override GetClientExtensionResponse GetClientExtension(StringList requestedExtensionIds, bool shouldReturnEnabledOnly, bool isUserScope, string userId, StringList userEnabledExtensionIds, StringList userDisabledExtensionIds, bool isDebug) { return Execute(()=>_service.GetClientExtension(requestedExtensionIds, shouldReturnEnabledOnly, isUserScope, userId, userEnabledExtensionIds, userDisabledExtensionIds, isDebug)); }

        public override void SetClientExtension(List<SetClientExtensionAction> actions) { Execute(()=>_service.SetClientExtension(actions)); }

        public override ServiceResponseCollection<UpdateItemResponse> UpdateItems(IEnumerable<Item> items, FolderId savedItemsDestinationFolderId, ConflictResolutionMode conflictResolution, MessageDisposition? messageDisposition, SendInvitationsOrCancellationsMode? sendInvitationsOrCancellationsMode) { return Execute(()=>_service.UpdateItems(items, savedItemsDestinationFolderId, conflictResolution, messageDisposition, sendInvitationsOrCancellationsMode)); }

        public override ServiceResponseCollection<UpdateItemResponse> UpdateItems(IEnumerable<Item> items, FolderId savedItemsDestinationFolderId, ConflictResolutionMode conflictResolution, MessageDisposition? messageDisposition, SendInvitationsOrCancellationsMode? sendInvitationsOrCancellationsMode, bool suppressReadReceipts) { return Execute(()=>_service.UpdateItems(items, savedItemsDestinationFolderId, conflictResolution, messageDisposition, sendInvitationsOrCancellationsMode, suppressReadReceipts)); }

        public override ServiceResponseCollection<GetAttachmentResponse> GetAttachments(Attachment[] attachments, BodyType? bodyType, IEnumerable<PropertyDefinitionBase> additionalProperties) { return Execute(()=>_service.GetAttachments(attachments, bodyType, additionalProperties)); }

        public override ServiceResponseCollection<GetAttachmentResponse> GetAttachments(string[] attachmentIds, BodyType? bodyType, IEnumerable<PropertyDefinitionBase> additionalProperties) { return Execute(()=>_service.GetAttachments(attachmentIds, bodyType, additionalProperties)); }

        public override IAsyncResult BeginGetUserPhoto(AsyncCallback callback, object state, string emailAddress, string userPhotoSize, string entityTag) { return Execute(()=>_service.BeginGetUserPhoto(callback, state, emailAddress, userPhotoSize, entityTag)); }

        public override IAsyncResult BeginSubscribeToGroupPushNotifications(AsyncCallback callback, object state, string groupMailboxSmtp, Uri url, int frequency, string watermark, string callerData, params EventType[] eventTypes) { return Execute(()=>_service.BeginSubscribeToGroupPushNotifications(callback, state, groupMailboxSmtp, url, frequency, watermark, callerData, eventTypes)); }

        public override IAsyncResult BeginSyncFolderItems(AsyncCallback callback, object state, FolderId syncFolderId, PropertySet propertySet, IEnumerable<ItemId> ignoredItemIds, int maxChangesReturned, int numberOfDays, SyncFolderItemsScope syncScope, string syncState) { return Execute(()=> _service.BeginSyncFolderItems(callback, state, syncFolderId, propertySet, ignoredItemIds, maxChangesReturned, numberOfDays, syncScope, syncState)); }

        public override ServiceResponseCollection<GetFolderResponse> BindToFolders(IEnumerable<FolderId> folderIds, PropertySet propertySet) { return Execute(()=>_service.BindToFolders(folderIds, propertySet)); }

        public override ServiceResponseCollection<GetItemResponse> BindToGroupItems(IEnumerable<ItemId> itemIds, PropertySet propertySet, string anchorMailbox) { return Execute(()=>_service.BindToGroupItems(itemIds, propertySet, anchorMailbox)); }

        public override GetUserPhotoResults EndGetUserPhoto(IAsyncResult asyncResult) { return Execute(()=>_service.EndGetUserPhoto(asyncResult)); }

        public override PushSubscription EndSubscribeToGroupPushNotifications(IAsyncResult asyncResult) { return Execute(()=>_service.EndSubscribeToGroupPushNotifications(asyncResult)); }

        public override Collection<Conversation> FindGroupConversation(ViewBase view, FolderId folderId, string anchorMailbox) { return Execute(()=> _service.FindGroupConversation(view, folderId, anchorMailbox)); }

        public override FindPeopleResultsBase FindPeople(FolderId folderId, SearchFilter searchFilter, ViewBase view) { return new FindPeopleResultsWrapper(Execute(()=>_service.FindPeople(folderId, searchFilter, view)), this); }

        public override ICollection<PersonaBase> FindPeople(FolderId folderId, SearchFilter searchFilter, ViewBase view, string queryString) { return new Collection<PersonaBase>(Execute(()=>_service.FindPeople(folderId, searchFilter, view, queryString)).Select((x) => (PersonaBase)new PersonaWrapper(x, this)).ToList()); }

        public override FindPeopleResultsBase FindPeople(WellKnownFolderName folderName, SearchFilter searchFilter, ViewBase view) { return new FindPeopleResultsWrapper(Execute(()=>_service.FindPeople(folderName, searchFilter, view)), this); }

        public override ICollection<PersonaBase> FindPeople(WellKnownFolderName folderName, SearchFilter searchFilter, ViewBase view, string queryString) { return new Collection<PersonaBase>(Execute(()=>_service.FindPeople(folderName, searchFilter, view, queryString)).Select((x) => (PersonaBase)new PersonaWrapper(x, this)).ToList()); }

        public override ConversationResponse GetGroupConversationItems(ConversationId conversationId, PropertySet propertySet, string syncState, IEnumerable<FolderId> foldersToIgnore, ConversationSortOrder? sortOrder, string anchorMailbox) { return Execute(()=>_service.GetGroupConversationItems(conversationId, propertySet, syncState, foldersToIgnore, sortOrder, anchorMailbox)); }

        public override GetOMEConfigurationResponse GetOMEConfiguration() { return Execute(()=>_service.GetOMEConfiguration()); }

        public override Collection<Person> GetPeopleInsights(IEnumerable<string> emailAddresses) { return Execute(()=>_service.GetPeopleInsights(emailAddresses)); }

        public override int GetUnifiedGroupUnseenCount(string groupMailboxSmtpAddress, DateTime lastVisitedTimeUtc) { return Execute(()=>_service.GetUnifiedGroupUnseenCount(groupMailboxSmtpAddress, lastVisitedTimeUtc)); }

        public override GetUserPhotoResults GetUserPhoto(string emailAddress, string userPhotoSize, string entityTag) { return Execute(()=>_service.GetUserPhoto(emailAddress, userPhotoSize, entityTag)); }

        public override Collection<Microsoft.Exchange.WebServices.Data.Groups.UnifiedGroupsSet> GetUserUnifiedGroups(IEnumerable<Microsoft.Exchange.WebServices.Data.Groups.RequestedUnifiedGroupsSet> requestedUnifiedGroupsSets) { return Execute(() => _service.GetUserUnifiedGroups(requestedUnifiedGroupsSets)); }

        public override Collection<Microsoft.Exchange.WebServices.Data.Groups.UnifiedGroupsSet> GetUserUnifiedGroups(IEnumerable<Microsoft.Exchange.WebServices.Data.Groups.RequestedUnifiedGroupsSet> requestedUnifiedGroupsSets, string userSmtpAddress) { return Execute(()=>_service.GetUserUnifiedGroups(requestedUnifiedGroupsSets, userSmtpAddress)); }

        public override void RegisterConsent(string id, Microsoft.Exchange.WebServices.Data.Enumerations.ConsentState state) { Execute(()=>_service.RegisterConsent(id, state)); }

        public override void SetOMEConfiguration(string xml) { Execute(()=>_service.SetOMEConfiguration(xml)); }

        public override void SetUnifiedGroupLastVisitedTime(string groupMailboxSmtpAddress, DateTime lastVisitedTimeUtc) { Execute(()=>_service.SetUnifiedGroupLastVisitedTime(groupMailboxSmtpAddress, lastVisitedTimeUtc)); }

        public override PushSubscription SubscribeToGroupPushNotifications(string groupMailboxSmtp, Uri url, int frequency, string watermark, string callerData, params EventType[] eventTypes) { return Execute(()=>_service.SubscribeToGroupPushNotifications(groupMailboxSmtp, url, frequency, watermark, callerData, eventTypes)); }

        public override ChangeCollection<ItemChange> SyncFolderItems(FolderId syncFolderId, PropertySet propertySet, IEnumerable<ItemId> ignoredItemIds, int maxChangesReturned, int numberOfDays, SyncFolderItemsScope syncScope, string syncState) { return Execute(()=> _service.SyncFolderItems(syncFolderId, propertySet, ignoredItemIds, maxChangesReturned, numberOfDays, syncScope, syncState)); }

        public override EmailMessageBase CreateEmailMessage() { return CreateWrapperFor<EmailMessageBase>(new EmailMessage(_service)); }
        public override AppointmentBase CreateAppointment() { return CreateWrapperFor<AppointmentBase>(new Appointment(_service)); }

        public override FolderBase CreateFolder() { return CreateWrapperFor(new Folder(_service)); }

        public override StreamingSubscriptionConnectionBase CreateStreamingSubscriptionConnection(int lifetime) { return new StreamingSubscriptionConnectionWrapper(new StreamingSubscriptionConnection(_service, lifetime), this); }

        public override UserConfigurationBase CreateUserConfiguration() { return new UserConfigurationWrapper(new UserConfiguration(_service), this); }

        protected internal override ItemBase Bind(ItemId id) { return CreateWrapperFor(Execute(()=> Item.Bind(_service, id))); }

        protected internal override ItemBase Bind(ItemId id, PropertySet propertySet) { return CreateWrapperFor(Execute(()=> Item.Bind(_service, id, propertySet))); }

        protected internal override AppointmentBase BindAppointment(ItemId id) { return CreateWrapperFor<AppointmentBase>(Execute(()=> Appointment.Bind(_service, id))); }

        protected internal override AppointmentBase BindAppointment(ItemId id, PropertySet propertySet) { return CreateWrapperFor<AppointmentBase>(Execute(()=> Appointment.Bind(_service, id, propertySet))); }

        protected internal override AppointmentBase BindAppointmentToOccurrence(ItemId recurringMasterId, int occurenceIndex) { return CreateWrapperFor<AppointmentBase>(Execute(()=>Appointment.BindToOccurrence(_service, recurringMasterId, occurenceIndex))); }

        protected internal override AppointmentBase BindAppointmentToOccurrence(ItemId recurringMasterId, int occurenceIndex, PropertySet propertySet) { return CreateWrapperFor<AppointmentBase>(Execute(()=> Appointment.BindToOccurrence(_service, recurringMasterId, occurenceIndex, propertySet))); }

        protected internal override AppointmentBase BindAppointmentToRecurringMaster(ItemId occurrenceId) { return CreateWrapperFor<AppointmentBase>(Execute(()=> Appointment.BindToRecurringMaster(_service, occurrenceId))); }

        protected internal override AppointmentBase BindAppointmentToRecurringMaster(ItemId occurrenceId, PropertySet propertySet) { return CreateWrapperFor<AppointmentBase>(Execute(()=> Appointment.BindToRecurringMaster(_service, occurrenceId, propertySet))); }

        protected internal override EmailMessageBase BindEmailMessage(ItemId itemId) { return CreateWrapperFor<EmailMessageBase>(Execute(()=> EmailMessage.Bind(_service, itemId))); }

        protected internal override EmailMessageBase BindEmailMessage(ItemId id, PropertySet propertySet) { return CreateWrapperFor<EmailMessageBase>(Execute(()=> EmailMessage.Bind(_service, id, propertySet))); }

        protected internal override FolderBase BindFolder(FolderId id) { return CreateWrapperFor(Execute(()=> Folder.Bind(_service, id))); }

        protected internal override FolderBase BindFolder(WellKnownFolderName name) { return CreateWrapperFor(Execute(()=> Folder.Bind(_service, name))); }

        protected internal override FolderBase BindFolder(FolderId id, PropertySet propertySet) { return CreateWrapperFor(Execute(()=> Folder.Bind(_service, id, propertySet))); }

        protected internal override FolderBase BindFolder(WellKnownFolderName name, PropertySet propertySet) { return CreateWrapperFor(Execute(()=> Folder.Bind(_service, name, propertySet))); }

        protected internal override ContactBase BindContact(ItemId id, PropertySet propertySet) { return CreateWrapperFor<ContactBase>(Execute(()=> Contact.Bind(_service, id, propertySet))); }

        protected internal override UserConfigurationBase Bind(string name, FolderId parentFolderId, UserConfigurationProperties properties) { return new UserConfigurationWrapper(Execute(()=>UserConfiguration.Bind(_service, name, parentFolderId, properties)),this); }

        protected internal override UserConfigurationBase Bind(string name, WellKnownFolderName parentFolderName, UserConfigurationProperties properties) { return new UserConfigurationWrapper(Execute(()=>UserConfiguration.Bind(_service, name, parentFolderName, properties)),this); }

        protected internal override PersonaBase BindPersona(ItemId id, PropertySet propertySet) { return new PersonaWrapper(Execute(()=>Persona.Bind(_service, id, propertySet)), this); }

        protected internal override PersonaBase BindPersona(ItemId id) { return new PersonaWrapper(Execute(()=>Persona.Bind(_service, id)), this); }

        public override string GetPrimarySmtpAddress(string email) {
            var match = ResolveName("smtp:" + email)
                .Where((resolution) => resolution.Mailbox.MailboxType == MailboxType.Mailbox)
                .FirstOrDefault();
            return match != null ? match.Mailbox.Address : "";
        }
        
        #region Exception Wrapper
        
        [System.Diagnostics.CodeAnalysis.SuppressMessage("ReSharper", "ParameterOnlyUsedForPreconditionCheck.Global")]
        protected internal virtual void Execute(Action action) {
            action.Invoke();
        }

        protected internal virtual T Execute<T>(Func<T> action) {
            return action.Invoke();
        }

        #endregion
    }
}
