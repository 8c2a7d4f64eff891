/*
 * Drives CalteRo's appointment resolver, account settings provider, room calendar configuration,
 * location field and free/busy descriptor against EWS clients whose mailbox data come from JSON
 * files under a temporary folder. Each test instance gets its own root, points EWS_STANDIN_STORE
 * at it, and on Dispose restores the previous value and deletes the folder if it exists. Write
 * lays files out as root/mailbox/Calendar/id.json, and an ItemId with the same id reads the file
 * back. Service builds a client with a fixed URL and the UTC time zone, impersonating a mailbox
 * when one is given.
 */
using System;
using System.IO;
using System.Linq;
using CalteRo;
using ExchangeWebServicesAbstractions;
using Microsoft.Exchange.WebServices.Autodiscover;
using Microsoft.Exchange.WebServices.Data;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace ExchangeBookingSyncService.Tests
{
    /// <summary>
    /// DisableParallelization makes this collection run apart from all other collections, so the
    /// environment variable is never changed by two classes at once.
    /// </summary>
    [CollectionDefinition("Process-wide state", DisableParallelization = true)]
    public class ProcessWideStateCollection
    {
    }

    /// <summary>
    /// 003's callers against the stand-in Exchange store, which reads EWS_STANDIN_STORE on every call, among them
    /// CalteRo's public calls that the service never makes.
    /// </summary>
    [Collection("Process-wide state")]
    public class ExchangeStoreTests : IDisposable
    {
        static readonly DateTime start = new DateTime(2030, 1, 7, 9, 0, 0, DateTimeKind.Utc);

        readonly string root = Path.Combine(Path.GetTempPath(), "ews-store-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Read during field initialization, before the constructor replaces it.
        /// </summary>
        readonly string previousRoot = Environment.GetEnvironmentVariable("EWS_STANDIN_STORE");

        public ExchangeStoreTests()
        {
            Environment.SetEnvironmentVariable("EWS_STANDIN_STORE", root);
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("EWS_STANDIN_STORE", previousRoot);
            // Directory.Delete throws on a missing folder, hence the check.
            if (Directory.Exists(root)) Directory.Delete(root, true);
        }

        [Fact]
        public void ResolverDescribesAMeetingAndASeriesWithItsMovedAndDeletedOccurrences()
        {
            Write("resolve@example.com", "single", Meeting("Review", start));
            // A daily series of five: the second occurrence is moved two hours later and the third
            // is deleted.
            Write("resolve@example.com", "series", new
            {
                Subject = "Stand-up", Start = start, End = start.AddMinutes(30),
                RequiredAttendees = new[] { new { Address = "anna@example.com" } },
                Recurrence = new { Pattern = "Daily", StartDate = start.Date, NumberOfOccurrences = 5 },
                ModifiedOccurrences = new[] { new { OriginalStart = start.AddDays(1), Start = start.AddDays(1).AddHours(2), End = start.AddDays(1).AddHours(2.5) } },
                DeletedOccurrences = new[] { start.AddDays(2) }
            });
            var service = Service("resolve@example.com");

            // Resolve returns a task; Result blocks until it finishes.
            var single = new AppointmentResolver().Resolve(ExchangeAppointmentId.CreateFromItemId(new ItemId("single")), service).Result;
            Assert.Equal("Review", single.Definition.Subject);
            // The single meeting runs from 09:00 to 10:00 UTC, as written.
            Assert.Equal(new[] { start, start.AddHours(1) }, new[] { single.Definition.Period.StartUtc, single.Definition.Period.EndUtc });
            Assert.Contains(single.Definition.Participants, p => p.SmtpAddress == "anna@example.com");

            var series = new AppointmentResolver().Resolve(ExchangeAppointmentId.CreateFromItemId(new ItemId("series")), service).Result;
            Assert.Equal(5, series.Recurrence.NumberOfOccurrences);
            var exceptions = series.Recurrence.Exceptions.OrderBy(e => e.OriginalStartTime.UtcTime).ToList();
            // Sorted by original start, the moved day-1 occurrence comes first and is not deleted,
            // and the deleted day-2 one follows.
            Assert.Equal(new[] { false, true }, exceptions.Select(e => e.IsDeleted));
            // A moved occurrence reports its new time, 11:00 UTC, while its original start stays
            // 09:00.
            Assert.Equal(start.AddDays(1).AddHours(2), exceptions[0].Period.StartUtc);
            Assert.Equal(start.AddDays(2), exceptions[1].OriginalStartTime.UtcTime);
        }

        [Fact]
        public void ResolverKeepsTheLastOccurrenceOfASeriesEndingOnADateWestOfUtc()
        {
            // A weekly series at 15:00 UTC, which is 10:00 in New York in January, ending on the
            // date 14 days after the start.
            Write("resolve@example.com", "series", new
            {
                Subject = "Stand-up", Start = start.AddHours(6), End = start.AddHours(6.5), StartTimeZone = "America/New_York",
                Recurrence = new { Pattern = "Weekly", StartDate = start.Date, EndDate = start.Date.AddDays(14) }
            });

            var series = new AppointmentResolver().Resolve(ExchangeAppointmentId.CreateFromItemId(new ItemId("series")), Service("resolve@example.com")).Result;
            // The end date is reported in local time as the date written.
            Assert.Equal(start.Date.AddDays(14), series.Recurrence.PatternEndDate.Value.LocalTime);
            // The occurrence on the end date itself, 2030-01-21 15:00 UTC, is the last one
            // returned.
            Assert.Equal(start.AddDays(14).AddHours(6), series.GetOccurrences().Last().Period.StartUtc);
        }

        [Fact]
        public void SettingsProviderResolvesAKnownAliasAndMarksAnUnknownAddressInvalid()
        {
            Directory.CreateDirectory(Path.Combine(root, "owner@example.com"));
            // A mailbox folder with a Mailbox.json listing one alias is all the provider needs to
            // resolve that alias.
            File.WriteAllText(Path.Combine(root, "owner@example.com", "Mailbox.json"), JsonConvert.SerializeObject(new { DisplayName = "Owner", Aliases = new[] { "alias@example.com" } }));
            var provider = SettingsProvider();

            var known = new ExchangeAccount("alias@example.com", provider);
            Assert.True(provider.Resolve(known));
            // Resolution replaces the alias with the address of the folder that lists it.
            Assert.Equal("owner@example.com", known.PrimarySmtpAddress);

            var unknown = new ExchangeAccount("nobody@example.com", provider);
            // An address with no folder and no alias fails resolution and marks the account
            // InvalidAccount.
            Assert.False(provider.Resolve(unknown));
            Assert.Equal(ExchangeAccountResolutionStatus.InvalidAccount, unknown.Status);
        }

        [Fact]
        public void RoomConfigurationHasItsDelegateAndReadsBackSavedSettings()
        {
            Directory.CreateDirectory(Path.Combine(root, "room@example.com", "Calendar"));
            // Two permissions are set up, Editor and Reviewer, to show which level counts as a
            // delegate.
            File.WriteAllText(Path.Combine(root, "room@example.com", "Mailbox.json"), JsonConvert.SerializeObject(new
            {
                CalendarPermissions = new[] { new { Name = "Anna", Address = "anna@example.com", PermissionLevel = "Editor" }, new { Name = "Bob", Address = "bob@example.com", PermissionLevel = "Reviewer" } }
            }));
            var service = Service(null);

            var configuration = RoomCalendarConfiguration.Bind(service, "room@example.com");
            // Only the Editor entry is returned as a delegate.
            Assert.Equal(new[] { "Anna <anna@example.com>" }, configuration.ResourceDelegates.Value.Select(a => a.ToString()));
            configuration.AllowConflicts = true;
            // The two settings are saved by separate updates, each after a fresh Bind.
            configuration.Update(service);
            var saved = RoomCalendarConfiguration.Bind(service, "room@example.com");
            saved.AutomateProcessing = CalendarProcessing.AutoAccept;
            saved.Update(service);

            var readBack = RoomCalendarConfiguration.Bind(service, "room@example.com");
            // Both values survive, so the second update did not overwrite the first.
            Assert.True(readBack.AllowConflicts.Value);
            Assert.Equal(CalendarProcessing.AutoAccept, readBack.AutomateProcessing.Value);
            // A setting that was never saved stays unspecified.
            Assert.False(readBack.BookingWindowInDays.IsValueSpecified);
        }

        [Fact]
        public void LocationIsReadUpdatedAndReadBackFromTheFile()
        {
            Write("anna@example.com", "meeting", new { Subject = "Review", Start = start, End = start.AddHours(1), Location = "Room 1" });
            var service = Service("anna@example.com");
            // ExtendedProperties are loaded so the location field can read everything it uses.
            var appointment = AppointmentBase.Bind(service, new ItemId("meeting"), AppointmentProperties.ExtendedProperties);

            var field = AppointmentLocationField.Get(appointment);
            // A plain text location yields one entry with a display name and an empty address.
            Assert.Equal(new[] { "Room 1 " }, field.Locations.Select(l => l.DisplayName + " " + l.EmailAddress));
            // An enhanced location with a name but no address falls through to the location text.
            appointment.EnhancedLocation = new EnhancedLocation("Room 1");
            Assert.Equal(new[] { "Room 1 " }, AppointmentLocationField.Get(appointment).Locations.Select(l => l.DisplayName + " " + l.EmailAddress));
            // Giving the location an address lets it be stored as an enhanced location.
            field.Locations[0] = new AppointmentLocationDetails { DisplayName = "Room 2", EmailAddress = "room2@example.com" };
            field.Update(appointment);
            // field.Update only changes the appointment in memory; appointment.Update then writes
            // the file.
            appointment.Update(ConflictResolutionMode.AlwaysOverwrite, SendInvitationsOrCancellationsMode.SendToNone);

            var stored = JObject.Parse(File.ReadAllText(Path.Combine(root, "anna@example.com", "Calendar", "meeting.json")));
            // The address ends up under EnhancedLocation.PersonaPostalAddress.Uri in the stored
            // JSON.
            Assert.Equal("room2@example.com", (string)stored["EnhancedLocation"]["PersonaPostalAddress"]["Uri"]);
            var readBack = AppointmentLocationField.Get(AppointmentBase.Bind(service, new ItemId("meeting"), AppointmentProperties.ExtendedProperties));
            Assert.Equal(new[] { "Room 2 room2@example.com" }, readBack.Locations.Select(l => l.DisplayName + " " + l.EmailAddress));
        }

        [Fact]
        public void LocationWithoutAnAddressIsWrittenBackAsText()
        {
            Write("anna@example.com", "meeting", new { Subject = "Review", Start = start, End = start.AddHours(1), Location = "Room 1" });
            var service = Service("anna@example.com");
            var appointment = AppointmentBase.Bind(service, new ItemId("meeting"), AppointmentProperties.ExtendedProperties);

            var field = AppointmentLocationField.Get(appointment);
            // Only the name changes, so with no address the location is written back as text.
            field.Locations[0].DisplayName = "Room 3";
            field.Update(appointment);
            appointment.Update(ConflictResolutionMode.AlwaysOverwrite, SendInvitationsOrCancellationsMode.SendToNone);

            var readBack = AppointmentLocationField.Get(AppointmentBase.Bind(service, new ItemId("meeting"), AppointmentProperties.ExtendedProperties));
            Assert.Equal(new[] { "Room 3 " }, readBack.Locations.Select(l => l.DisplayName + " " + l.EmailAddress));
        }

        [Fact]
        public void FreeBusyOverAWindowShowsABusyAndATentativeItem()
        {
            Write("room@example.com", "busy", new { Subject = "Busy", Start = start, End = start.AddHours(1) });
            // Busy from 09:00 to 10:00 and tentative from 11:00 to 12:00 UTC.
            Write("room@example.com", "tentative", new { Subject = "Maybe", Start = start.AddHours(2), End = start.AddHours(3), LegacyFreeBusyStatus = "Tentative" });
            // The window covers four hours, 09:00 to 13:00, which gives four one-hour slots.
            var period = DateTimeRangeWithZone.FromUtc(start, start.AddHours(4), TimeZoneInfo.Utc);

            var results = Service(null).GetUserAvailability(new[] { new AttendeeInfo("room@example.com") }, new TimeWindow(period.StartUtc, period.EndUtc), AvailabilityData.FreeBusy);

            // The descriptor gives one character per 60-minute slot of the window.
            var descriptor = results.AttendeesAvailability[0].AsFreeBusyDescriptor(period, 60);
            // One hour a character: busy (2), free (0), tentative (1), free.
            Assert.Equal("2010", descriptor.FreeBusyString);
        }

        /// <summary>
        /// Built as Factory builds its clients, without the configuration from the database.
        /// </summary>
        static EnhancedExchangeServiceWrapper Service(string mailbox)
        {
            var service = new EnhancedExchangeServiceWrapper(new ExchangeService(ExchangeVersion.Exchange2013_SP1, TimeZoneInfo.Utc))
            {
                DateTimePrecision = DateTimePrecision.Milliseconds,
                Url = new Uri("https://mail.example.com/EWS/Exchange.asmx")
            };
            // With no mailbox the client does not impersonate anyone, as used by calls that name
            // the mailbox themselves.
            if (mailbox != null) service.Impersonate(mailbox);
            return service;
        }

        /// <summary>
        /// The provider gets factories for an autodiscover client and an EWS client, plus a third
        /// factory that returns null.
        /// </summary>
        static ExchangeUserSettingsProvider SettingsProvider()
            => new ExchangeUserSettingsProvider(
                () => new EnhancedAutodiscoverServiceWrapper(new AutodiscoverService(ExchangeVersion.Exchange2013_SP1) { Url = new Uri("https://mail.example.com/autodiscover/autodiscover.svc") }),
                () => Service(null), () => null);

        /// <summary>
        /// A one-hour meeting with one required attendee who has accepted.
        /// </summary>
        static object Meeting(string subject, DateTime at)
            => new { Subject = subject, Start = at, End = at.AddHours(1), RequiredAttendees = new[] { new { Address = "anna@example.com", ResponseType = "Accept" } } };

        void Write(string mailbox, string id, object item)
        {
            // CreateDirectory also returns an existing folder, so repeated writes to one mailbox
            // work.
            var folder = Directory.CreateDirectory(Path.Combine(root, mailbox, "Calendar")).FullName;
            File.WriteAllText(Path.Combine(folder, id + ".json"), JsonConvert.SerializeObject(item));
        }
    }
}
