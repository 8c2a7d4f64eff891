/*
 * Reads and writes a room mailbox's calendar processing settings, each held as a
 * CalendarConfigurationValue property, through the "Calendar" user configuration object of the
 * mailbox's calendar folder. Bind loads the folder's permissions and creation time, builds
 * defaults, and fills resource delegates from Editor permissions. It then copies recognised
 * dictionary entries onto properties through a static key-to-property map and resolves the three
 * address lists. Update writes back only explicitly set values through
 * UpdateUserConfigurationDictionary, then saves a new object or updates the existing one.
 * GetSupportedCalendarConfiguration supplies required values against which settings are reported
 * as incompatible.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using ExchangeWebServicesAbstractions;
using ExchangeWebServicesAbstractions.Helpers;
using Microsoft.Exchange.WebServices.Data;
using Tallerel;

namespace CalteRo
{
    public class RoomCalendarConfiguration
    {
        private readonly string _calendarSmtpAddress;
        /// <summary>
        /// Maps each dictionary key to the property it populates; it is built once in the static
        /// constructor and used only by Bind.
        /// </summary>
        private static readonly Dictionary<string, PropertyInfo> KnownConfigurationKeyProperties;

        /// <summary>
        /// Each public property is registered under its attribute key, if it has one, or otherwise
        /// under its name; BookInPolicy, for example, is registered under its attribute's key and
        /// not under "BookInPolicy". ResourceDelegates is skipped, so a stored entry with that name
        /// never overwrites the delegate list taken from permissions.
        /// </summary>
        static RoomCalendarConfiguration()
        {
            KnownConfigurationKeyProperties = new Dictionary<string, PropertyInfo>();

            var properties = typeof(RoomCalendarConfiguration).GetProperties();
            foreach (var property in properties)
            {
                var calendarUserConfigurationKeyAttribute = property.GetCustomAttributes(typeof(CalendarUserConfigurationKeyAttribute), false).Cast<CalendarUserConfigurationKeyAttribute>().SingleOrDefault();
                var key = calendarUserConfigurationKeyAttribute == null ? property.Name : calendarUserConfigurationKeyAttribute.Key;
                if (key == "ResourceDelegates")
                    continue;

                KnownConfigurationKeyProperties[key] = property;
            }
        }

        /// <summary>
        /// A null folder is allowed; it leaves the creation time at DateTime.MinValue, so
        /// AutomateProcessing defaults to AutoUpdate.
        /// </summary>
        private RoomCalendarConfiguration(string calendarSmtpAddress, CalendarFolderBase calendarFolder)
        {
            _calendarSmtpAddress = calendarSmtpAddress;

            // Every property gets a default here, and none is marked specified, so Update writes
            // nothing until values are assigned or read from the dictionary.
            AllBookInPolicy = new CalendarConfigurationValue<bool>(true);

            var folderCreationTime = new DateTime();
            if (calendarFolder != null)
            {
                // ReSharper disable once UnusedVariable
                var dontCare = calendarFolder.TryGetProperty(ExtendedProperties.PidTagCreationTime, out folderCreationTime);
            }
            // AutoAccept becomes the default only when there is a folder, its service is Exchange
            // Online, and its creation time is later than the cutoff below; in every other case
            // the default is AutoUpdate.
            var exchangeOnline = calendarFolder != null && calendarFolder.Service.IsExchangeOnline();
            var defaultAutomateProcessing = CalendarProcessing.AutoUpdate;
            if (exchangeOnline && folderCreationTime > new DateTime(2018, 11, 15, 0, 0, 0, DateTimeKind.Utc))
            {
                // Since Exchange Online maintenance on 11/15/2018 the default has been AutomateProcessing equals AutoAccept.
                // Since therefore this default setting not need to be explicitly specified here after mentioned date .
                defaultAutomateProcessing = CalendarProcessing.AutoAccept;
            }
            AutomateProcessing = new CalendarConfigurationValue<CalendarProcessing>(defaultAutomateProcessing);
            
            AllRequestInPolicy = new CalendarConfigurationValue<bool>(false);
            AllRequestOutOfPolicy = new CalendarConfigurationValue<bool>(false);
            AddAdditionalResponse = new CalendarConfigurationValue<bool>(false);
            AdditionalResponse = new CalendarConfigurationValue<string>(string.Empty);
            AddNewRequestsTentatively = new CalendarConfigurationValue<bool>(true);
            AllowConflicts = new CalendarConfigurationValue<bool>(false);
            BookingWindowInDays = new CalendarConfigurationValue<int>(180);
            MaximumDurationInMinutes = new CalendarConfigurationValue<int>(1440);
            AllowRecurringMeetings = new CalendarConfigurationValue<bool>(true);
            EnforceSchedulingHorizon = new CalendarConfigurationValue<bool>(true);
            ScheduleOnlyDuringWorkHours = new CalendarConfigurationValue<bool>(false);
            ConflictPercentageAllowed = new CalendarConfigurationValue<int>(0);
            MaximumConflictInstances = new CalendarConfigurationValue<int>(0);
            ForwardRequestsToDelegates = new CalendarConfigurationValue<bool>(true);
            DeleteAttachments = new CalendarConfigurationValue<bool>(true);
            DeleteComments = new CalendarConfigurationValue<bool>(true);
            RemovePrivateProperty = new CalendarConfigurationValue<bool>(true);
            DeleteSubject = new CalendarConfigurationValue<bool>(true);
            AddOrganizerToSubject = new CalendarConfigurationValue<bool>(true);
            DeleteNonCalendarItems = new CalendarConfigurationValue<bool>(true);
            TentativePendingApproval = new CalendarConfigurationValue<bool>(true);
            EnableResponseDetails = new CalendarConfigurationValue<bool>(true);
            OrganizerInfo = new CalendarConfigurationValue<bool>(true);
            ResourceDelegates = new ResourceDelegatesCalendarConfigurationValue();
            
            // These Configuration values are stored as User Configuration
            RequestOutOfPolicy = new AddressesCalendarConfigurationValue();
            BookInPolicy = new AddressesCalendarConfigurationValue();
            RequestInPolicy = new AddressesCalendarConfigurationValue();
            RemoveOldMeetingMessages = new CalendarConfigurationValue<bool>(true);
            AddNewRequestsTentatively = new CalendarConfigurationValue<bool>(true);
            ProcessExternalMeetingMessages = new CalendarConfigurationValue<bool>(false);
            RemoveForwardedMeetingNotifications = new CalendarConfigurationValue<bool>(false);
        }

        public CalendarConfigurationValue<bool> AddAdditionalResponse { get; set; }
        public CalendarConfigurationValue<string> AdditionalResponse { get; set; }
        public CalendarConfigurationValue<bool> AddNewRequestsTentatively { get; set; }
        public CalendarConfigurationValue<bool> AddOrganizerToSubject { get; set; }
        public CalendarConfigurationValue<bool> AllBookInPolicy { get; set; }
        public CalendarConfigurationValue<bool> AllowConflicts { get; set; }
        public CalendarConfigurationValue<bool> AllowRecurringMeetings { get; set; }
        public CalendarConfigurationValue<bool> AllRequestInPolicy { get; set; }
        public CalendarConfigurationValue<bool> AllRequestOutOfPolicy { get; set; }
        public CalendarConfigurationValue<CalendarProcessing> AutomateProcessing { get; set; }
        public CalendarConfigurationValue<int> BookingWindowInDays { get; set; }

        /// <summary>
        /// Read and written under the attribute's key rather than the property name, both by Bind
        /// and by UpdateUserConfigurationDictionary.
        /// </summary>
        [CalendarUserConfigurationKey("BookInPolicyLegDN")]
        public AddressesCalendarConfigurationValue BookInPolicy { get; set; }

        public CalendarConfigurationValue<int> ConflictPercentageAllowed { get; set; }
        public CalendarConfigurationValue<bool> DeleteAttachments { get; set; }
        public CalendarConfigurationValue<bool> DeleteComments { get; set; }
        public CalendarConfigurationValue<bool> DeleteNonCalendarItems { get; set; }
        public CalendarConfigurationValue<bool> DeleteSubject { get; set; }
        public CalendarConfigurationValue<bool> EnableResponseDetails { get; set; }
        public CalendarConfigurationValue<bool> EnforceSchedulingHorizon { get; set; }
        public CalendarConfigurationValue<bool> ForwardRequestsToDelegates { get; set; }
        public CalendarConfigurationValue<int> MaximumConflictInstances { get; set; }
        public CalendarConfigurationValue<int> MaximumDurationInMinutes { get; set; }
        public CalendarConfigurationValue<bool> OrganizerInfo { get; set; }
        public CalendarConfigurationValue<bool> ProcessExternalMeetingMessages { get; set; }
        public CalendarConfigurationValue<bool> RemoveForwardedMeetingNotifications { get; set; }
        public CalendarConfigurationValue<bool> RemoveOldMeetingMessages { get; set; }
        public CalendarConfigurationValue<bool> RemovePrivateProperty { get; set; }

        [CalendarUserConfigurationKey("RequestInPolicyLegDN")]
        public AddressesCalendarConfigurationValue RequestInPolicy { get; set; }

        [CalendarUserConfigurationKey("RequestOutOfPolicyLegDN")]
        public AddressesCalendarConfigurationValue RequestOutOfPolicy { get; set; }
        
        /// <summary>
        /// Skipped when writing; its value comes only from folder permissions in Bind.
        /// </summary>
        [NonCalendarUserConfigurationKey]
        public ResourceDelegatesCalendarConfigurationValue ResourceDelegates { get; set; }
        public CalendarConfigurationValue<bool> ScheduleOnlyDuringWorkHours { get; set; }
        public CalendarConfigurationValue<bool> TentativePendingApproval { get; set; }

        /// <summary>
        /// Updates the room mailbox configuration determined by the SMTP address supplied in the ctor
        /// </summary>
        public void Update(ExchangeBaseService service)
        {
            if (service == null) throw new ArgumentNullException("service");
            // Instances from GetSupportedCalendarConfiguration have no SMTP address, so they fail
            // here.
            if (_calendarSmtpAddress == null) throw new InvalidOperationException("Cannot update room calendar configuration as no SMTP address has been specified");

            // We can't probe for the existence of the user configuration object, which therefore forces
            // us to attempt a bind and create the object from scratch in case the bind fails.
            var folderId = new FolderId(WellKnownFolderName.Calendar, _calendarSmtpAddress);

            // BindToUserConfiguration returns null only when the object does not exist, and a new
            // empty one is created in that case; any other service error propagates.
            var userConfiguration = BindToUserConfiguration(service, folderId) ?? service.CreateUserConfiguration();

            // The dictionary is changed in memory first; nothing reaches the server until Save or
            // Update below.
            this.UpdateUserConfigurationDictionary(userConfiguration.Dictionary);

            // A null ItemId is taken to mean the object has never been stored, so it is saved
            // under the name "Calendar" in the mailbox's calendar folder; a bound object is
            // updated in place.
            if (userConfiguration.ItemId == null)
                userConfiguration.Save("Calendar", new FolderId(WellKnownFolderName.Calendar, _calendarSmtpAddress));
            else
                userConfiguration.Update();
        }

        /// <summary>
        /// Every property except the ones marked NonCalendarUserConfigurationKey is written under
        /// its attribute key or its name. Each public property must hold a non-null
        /// CalendarConfigurationValueBase, or the cast or the call fails. Unspecified values leave
        /// their dictionary entries as they were.
        /// </summary>
        public void UpdateUserConfigurationDictionary(UserConfigurationDictionary configurationDictionary)
        {
            var properties = this.GetType().GetProperties();
            foreach (var property in properties)
            {
                var calendarUserConfigurationKeyAttribute = property.GetCustomAttributes(typeof(CalendarUserConfigurationKeyAttribute), false).Cast<CalendarUserConfigurationKeyAttribute>().SingleOrDefault();
                var nonCalendarUserConfigurationKeyAttribute = property.GetCustomAttributes(typeof (NonCalendarUserConfigurationKeyAttribute), false);
                if (calendarUserConfigurationKeyAttribute != null || !nonCalendarUserConfigurationKeyAttribute.Any())
                {
                    var key = calendarUserConfigurationKeyAttribute == null ? property.Name : calendarUserConfigurationKeyAttribute.Key;
                    var calendarConfigurationValue = (CalendarConfigurationValueBase) property.GetValue(this);
                    calendarConfigurationValue.UpdateUserConfiguration(key, configurationDictionary);
                }
            }
        }
        
        /// <summary>
        /// Binds to the room mailbox configuration identified by smtpAddress
        /// </summary>
        /// <param name="smtpAddress">The SMTP address of the room mailbox who's configuration should be bound to</param>
        public static RoomCalendarConfiguration Bind(ExchangeBaseService service, string smtpAddress)
        {
            if (service == null) throw new ArgumentNullException("service");
            if (smtpAddress == null) throw new ArgumentNullException("smtpAddress");
            
            var folderId = new FolderId(WellKnownFolderName.Calendar, smtpAddress);
            // The permissions feed the resource delegates below, and the creation time selects the
            // AutomateProcessing default in the constructor.
            var calendarFolder = CalendarFolderBase.Bind(service,
                                                         folderId,
                                                         new PropertySet(FolderSchema.Permissions,
                                                                         ExtendedProperties.PidTagCreationTime));
            var configuration = new RoomCalendarConfiguration(smtpAddress, calendarFolder);

            // Delegates are the Editor entries that have a non-empty primary SMTP address; for
            // example, two Editors and one Reviewer give two delegates. With no match the delegate
            // list keeps its empty default and stays unspecified.
            var resourceDelegateResolutions = calendarFolder.Permissions
                               .Where(x => x.PermissionLevel == FolderPermissionLevel.Editor &&
                                           !string.IsNullOrEmpty(x.UserId.PrimarySmtpAddress))
                               .Select(x => new EmailAddress(x.UserId.DisplayName, x.UserId.PrimarySmtpAddress))
                               .ToArray();
            if (resourceDelegateResolutions.Any())
                configuration.ResourceDelegates.Value = resourceDelegateResolutions;

            var userConfiguration = BindToUserConfiguration(service, folderId);

            if (userConfiguration != null)
            {
                // Only KeyValuePair<object, object> entries with string keys are considered, and
                // keys missing from the map are logged and ignored.
                foreach (KeyValuePair<object, object> item in userConfiguration.Dictionary.OfType<KeyValuePair<object, object>>())
                {
                    var key = item.Key as string;
                    if (key == null) continue;
                    PropertyInfo property;
                    if (!KnownConfigurationKeyProperties.TryGetValue(key, out property))
                    {
                        Log.Info(UncategorizedLogEvents.Uncategorized_861, "Encountered unknown configuration: " + key);
                        continue;
                    }
                    try
                    {
                        // The raw stored value is assigned through reflection to the wrapper's
                        // Value property, which also marks it specified. If the stored type does
                        // not fit the property, the exception is logged and the setting keeps its
                        // default.
                        var calendarConfigurationValue = (CalendarConfigurationValueBase) property.GetValue(configuration);
                        // Reinterpret the value and set it on the value property of the configuration value
                        calendarConfigurationValue.GetType().GetProperty("Value").SetValue(calendarConfigurationValue, item.Value);
                    }
                    catch (Exception e)
                    {
                        Log.Error(UncategorizedLogEvents.Uncategorized_777, "An error occurred while populating CalendarConfiguration." + key + "=" + item.Value, e);
                    }
                }
            }
            // Make display names available (resolved) for the different settings
            configuration.RequestInPolicy.Resolve(service);
            // Resolution runs after the dictionary copy, so each list resolves the addresses read
            // from storage; every entry costs one directory lookup.
            configuration.RequestOutOfPolicy.Resolve(service);
            configuration.BookInPolicy.Resolve(service);
            return configuration;
        }

        /// <summary>
        /// Gets a configuration object for a room calendar configuration supported by RES 
        /// </summary>
        public static RoomCalendarConfiguration GetSupportedCalendarConfiguration()
        {
            // Each assignment goes through the implicit conversion from T, so these seven settings
            // are the only specified ones and the only ones the compatibility check compares.
            return new RoomCalendarConfiguration(null, null)
                {
                    AddNewRequestsTentatively = true,
                    AutomateProcessing = CalendarProcessing.AutoAccept,
                    AllowConflicts = false,
                    AllowRecurringMeetings = true,
                    ProcessExternalMeetingMessages = false,
                    ScheduleOnlyDuringWorkHours = false,
                    TentativePendingApproval = true
                };
        }

        /// <summary>
        /// Returns the names of the properties containing a value that isn't supported by RES configuration
        /// </summary>
        public IEnumerable<string> GetIncompatibleRoomCalendarConfigurationSettings()
        {
            return GetIncompatibleRoomCalendarConfigurationSettings(this);
        }

        /// <summary>
        /// Lazily yields the property names whose effective value differs from a specified
        /// supported value. For example, a bound configuration with no stored AutomateProcessing
        /// and the AutoUpdate default differs from AutoAccept, so "AutomateProcessing" is yielded.
        /// Property names are returned, not dictionary keys.
        /// </summary>
        private static IEnumerable<string> GetIncompatibleRoomCalendarConfigurationSettings(RoomCalendarConfiguration configuration)
        {
            var supportedConfiguration = RoomCalendarConfiguration.GetSupportedCalendarConfiguration();
            foreach (var property in supportedConfiguration.GetType().GetProperties())
            {
                var supportedValue = (CalendarConfigurationValueBase) property.GetValue(supportedConfiguration);
                if (!supportedValue.IsValueSpecified)
                    continue;

                var value = ((CalendarConfigurationValueBase)property.GetValue(configuration));
                if (!value.Equals(supportedValue))
                    yield return property.Name;
            }
        }

        /// <summary>
        /// Populates any settings explicitly set on configuration instance, onto the configuration instance supplied as an argument to the method.
        /// </summary>
        public void ApplySpecifiedSettingsTo(RoomCalendarConfiguration configuration)
        {
            foreach (var property in this.GetType().GetProperties())
            {
                var value = (CalendarConfigurationValueBase)property.GetValue(this);
                if (!value.IsValueSpecified)
                    continue;

                if (!((CalendarConfigurationValueBase)property.GetValue(configuration)).Equals(value))
                    property.SetValue(configuration, value);
            }
        }

        /// <summary>
        /// Binds to the UserConfiguration object
        /// </summary>
        private static UserConfigurationBase BindToUserConfiguration(ExchangeBaseService service, FolderId folderId)
        {
            try
            {
                return UserConfigurationBase.Bind(service, "Calendar", folderId, UserConfigurationProperties.Id | UserConfigurationProperties.Dictionary);
            }
            catch (ServiceResponseException e)
            {
                // A missing object maps to null so that callers can create one; every other
                // service error is rethrown unchanged.
                if (e.ErrorCode == ServiceError.ErrorItemNotFound) return null;
                throw;
            }
        }

        /// <summary>
        /// Returns true only when there is at least one conflicting occurrence and the series has
        /// more than one occurrence. For example, (1, 3) gives true, while (1, 1) and (0, 5) give
        /// false; the configured conflict limits are not consulted.
        /// </summary>
        public bool IsRecurrenceConflictThresholdExceeded(int numberOfConflictingOccurrences, int totalNumberOfOccurrences)
        {
            if (numberOfConflictingOccurrences <= 0) return false;
            return totalNumberOfOccurrences > 1;
        }
    }
}
