// Stand-in for the EWS Managed API: the enumerations the project names.
using System;

namespace Microsoft.Exchange.WebServices.Data
{
    // Ordered oldest first: callers compare versions with < and >.
    public enum ExchangeVersion { Exchange2007_SP1, Exchange2010, Exchange2010_SP1, Exchange2010_SP2, Exchange2013, Exchange2013_SP1, Exchange2016 }

    public enum DateTimePrecision { Default, Seconds, Milliseconds }

    public enum ConnectingIdType { PrincipalName, SID, SmtpAddress }

    [Flags]
    public enum TraceFlags : long
    {
        None = 0, EwsRequest = 1, EwsResponse = 2, EwsResponseHttpHeaders = 4, EwsRequestHttpHeaders = 8,
        All = long.MaxValue
    }

    public enum IdFormat { EwsLegacyId, EwsId, EntryId, HexEntryId, StoreId, OwaId }

    /// <summary>
    /// Has fewer members than the managed API's WellKnownFolderName, which also lists folders such
    /// as ArchiveRoot and SearchFolders, so a folder name missing here cannot be passed to the
    /// stubbed calls.
    /// </summary>
    public enum WellKnownFolderName { Calendar, Contacts, DeletedItems, Drafts, Inbox, Journal, Notes, Outbox, SentItems, Tasks, MsgFolderRoot, Root, JunkEmail }

    public enum MeetingResponseType { Unknown, Organizer, Tentative, Accept, Decline, NoResponseReceived }

    /// <summary>
    /// Much shorter than the managed API's MapiPropertyType, which also has types such as Short,
    /// Float and CLSID, so the numeric values of these members need not match it.
    /// </summary>
    public enum MapiPropertyType { Binary, Boolean, Integer, Long, String, SystemTime, StringArray, Double }

    public enum DefaultExtendedPropertySet { Meeting, Appointment, Common, PublicStrings, Address, InternetHeaders, CalendarAssistant, UnifiedMessaging, Task, Sharing }

    public enum BasePropertySet { IdOnly, FirstClassProperties }

    public enum AppointmentType { Single, Occurrence, Exception, RecurringMaster }

    public enum Sensitivity { Normal, Personal, Private, Confidential }

    public enum LocationSource { None, LocationServices, PhonebookServices, Device, Contact, Resource }

    public enum DayOfTheWeek { Sunday, Monday, Tuesday, Wednesday, Thursday, Friday, Saturday, Day, Weekday, WeekendDay }

    public enum DayOfTheWeekIndex { First, Second, Third, Fourth, Last }

    public enum Month { January = 1, February, March, April, May, June, July, August, September, October, November, December }

    public enum ChangeType { Create, Update, Delete, ReadFlagChange }

    public enum SyncFolderItemsScope { NormalItems, NormalAndAssociatedItems }

    public enum EventType { Status, NewMail, Deleted, Modified, Moved, Copied, Created, FreeBusyChanged }

    public enum ResolveNameSearchLocation { DirectoryOnly, DirectoryThenContacts, ContactsOnly, ContactsThenDirectory }

    public enum ServiceResult { Success, Warning, Error }

    // The numbers are part of the contract: callers compare (int)ServiceError, and the two
    // errors at 331 and 339 tell a subscriber that the mailbox's grouping information changed.
    public enum ServiceError
    {
        /// <summary>
        /// Only a handful of the managed API's ServiceError members are declared here. An integer
        /// cast from any other code gives an unnamed value, whose ToString is just the number.
        /// </summary>
        NoError = 0,
        ErrorAccessDenied = 1,
        ErrorCalendarOccurrenceIndexIsOutOfRecurrenceRange = 2,
        ErrorCalendarOccurrenceIsDeletedFromRecurrence = 3,
        ErrorConnectionFailed = 4,
        ErrorExceededConnectionCount = 5,
        ErrorExpiredSubscription = 6,
        ErrorImpersonateUserDenied = 7,
        ErrorImpersonationFailed = 8,
        ErrorInternalServerError = 9,
        ErrorInternalServerTransientError = 10,
        ErrorInvalidMailbox = 11,
        ErrorInvalidOperation = 12,
        ErrorInvalidRequest = 13,
        ErrorInvalidSubscription = 14,
        ErrorInvalidSyncStateData = 15,
        ErrorItemCorrupt = 16,
        ErrorItemNotFound = 17,
        ErrorMailboxMoveInProgress = 18,
        ErrorMailboxStoreUnavailable = 19,
        ErrorMailReceiveQuotaExceeded = 20,
        ErrorNonExistentMailbox = 21,
        ErrorNonPrimarySmtpAddress = 22,
        ErrorServerBusy = 23,
        ErrorSubscriptionNotFound = 24,
        ErrorSyncFolderNotFound = 25,
        ErrorTimeoutExpired = 26,
        ErrorFolderNotFound = 27,
        ErrorGroupingInformationChanged = 331,
        ErrorSubscriptionGroupingChanged = 339,
    }

    public enum MailboxType { Unknown, OneOff, Mailbox, PublicFolder, PublicGroup, ContactGroup, Contact, GroupMailbox }

    public enum LegacyFreeBusyStatus { Free, Tentative, Busy, OOF, WorkingElsewhere, NoData }

    public enum FreeBusyViewType { None, MergedOnly, FreeBusy, FreeBusyMerged, Detailed, DetailedMerged }

    public enum FolderPermissionLevel { None, Owner, PublishingEditor, Editor, PublishingAuthor, Author, NoneditingAuthor, Reviewer, Contributor, FreeBusyTimeOnly, FreeBusyTimeAndSubjectAndLocation, Custom }

    [Flags]
    public enum UserConfigurationProperties { Id = 1, Dictionary = 2, XmlData = 4, BinaryData = 8, All = Id | Dictionary | XmlData | BinaryData }

    public enum ItemTraversal { Shallow, SoftDeleted, Associated }

    public enum FolderTraversal { Shallow, Deep, SoftDeleted }

    public enum OffsetBasePoint { Beginning, End }

    public enum AffectedTaskOccurrence { AllOccurrences, SpecifiedOccurrenceOnly }

    public enum AvailabilityData { FreeBusy, Suggestions, FreeBusyAndSuggestions }

    public enum BodyType { HTML, Text, Best }

    public enum ClientAccessTokenType { CallerIdentity, ExtensionCallback, ScopedToken }

    public enum ConflictResolutionMode { NeverOverwrite, AutoResolve, AlwaysOverwrite }

    public enum ConversationSortOrder { TreeOrderAscending, TreeOrderDescending, DateOrderAscending, DateOrderDescending }

    public enum DeleteMode { HardDelete, SoftDelete, MoveToDeletedItems }

    public enum DisableReasonType { NoReason, OutlookClientPerformance, OWAClientPerformance, MobileClientPerformance }

    public enum HoldAction { Create, Update, Remove }

    public enum MailboxSearchLocation { PrimaryOnly, ArchiveOnly, All }

    public enum MeetingRequestsDeliveryScope { DelegatesOnly, DelegatesAndMe, DelegatesAndSendInformationToMe, NoForward }

    public enum MessageDisposition { SaveOnly, SendOnly, SendAndSaveCopy }

    public enum RetentionType { Delete, Archive }

    public enum SearchPageDirection { Next, Previous }

    public enum SearchResultType { StatisticsOnly, PreviewOnly }

    public enum SortDirection { Ascending, Descending }

    public enum SendCancellationsMode { SendToNone, SendOnlyToAll, SendToAllAndSaveCopy }

    public enum SendInvitationsMode { SendToNone, SendOnlyToAll, SendToAllAndSaveCopy }

    public enum SendInvitationsOrCancellationsMode { SendToNone, SendOnlyToAll, SendOnlyToChanged, SendToAllAndSaveCopy, SendToChangedAndSaveCopy }

    public enum TeamMailboxLifecycleState { Active, Closed, Unlinked, PendingDelete }

    // Reached by name through reflection (EwsResponseParser passes its second value).
    internal enum ServiceErrorHandling { ReturnErrors, ThrowOnError }
}

namespace Microsoft.Exchange.WebServices.Data.Enumerations
{
    public enum ConsentState { NotResponded, Consented, Declined }
}

namespace Microsoft.Exchange.WebServices.Autodiscover
{
    public enum AutodiscoverErrorCode { NoError, RedirectAddress, RedirectUrl, InvalidUser, InvalidRequest, InvalidSetting, SettingIsNotAvailable, ServerBusy, InvalidDomain, NotFederated, InternalServerError }

    // Every value is requested on each GetUsersSettings call, so the set stays at what callers read.
    public enum UserSettingName { UserDisplayName, AutoDiscoverSMTPAddress, InternalEwsUrl, ExternalEwsVersion, ExternalOABUrl, CasVersion, MailboxVersion, GroupingInformation }

    public enum DomainSettingName { ExternalEwsUrl, ExternalEwsVersion }
}
