using System;
using System.IO;
using System.Linq;
using CalteRo;
using ExchangeWebServicesAbstractions;
using Microsoft.Exchange.WebServices.Data;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace ExchangeBookingSyncService.Tests
{
    /// <summary>
    /// CalteRo's public calls that the service never makes, against a stand-in Exchange store the test writes.
    /// </summary>
    [Collection("Process-wide state")]
    public class CalteRoLibraryTests : IDisposable
    {
        static readonly DateTime start = new DateTime(2030, 1, 7, 9, 0, 0, DateTimeKind.Utc);

        readonly string root = Path.Combine(Path.GetTempPath(), "ews-library-" + Guid.NewGuid().ToString("N"));
        readonly string previousRoot = Environment.GetEnvironmentVariable("EWS_STANDIN_STORE");

        public CalteRoLibraryTests()
        {
            Environment.SetEnvironmentVariable("EWS_STANDIN_STORE", root);
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("EWS_STANDIN_STORE", previousRoot);
            if (Directory.Exists(root)) Directory.Delete(root, true);
        }

        [Fact]
        public void RoomConfigurationHasItsDelegateAndReadsBackSavedSettings()
        {
            Directory.CreateDirectory(Path.Combine(root, "room@example.com", "Calendar"));
            File.WriteAllText(Path.Combine(root, "room@example.com", "Mailbox.json"), JsonConvert.SerializeObject(new
            {
                CalendarPermissions = new[] { new { Name = "Anna", Address = "anna@example.com", PermissionLevel = "Editor" }, new { Name = "Bob", Address = "bob@example.com", PermissionLevel = "Reviewer" } }
            }));
            var service = Service(null);

            var configuration = RoomCalendarConfiguration.Bind(service, "room@example.com");
            Assert.Equal(new[] { "Anna <anna@example.com>" }, configuration.ResourceDelegates.Value.Select(a => a.ToString()));
            configuration.AllowConflicts = true;
            configuration.Update(service);
            var saved = RoomCalendarConfiguration.Bind(service, "room@example.com");
            saved.AutomateProcessing = CalendarProcessing.AutoAccept;
            saved.Update(service);

            var readBack = RoomCalendarConfiguration.Bind(service, "room@example.com");
            Assert.True(readBack.AllowConflicts.Value);
            Assert.Equal(CalendarProcessing.AutoAccept, readBack.AutomateProcessing.Value);
            Assert.False(readBack.BookingWindowInDays.IsValueSpecified);
        }

        [Fact]
        public void LocationIsReadUpdatedAndReadBackFromTheFile()
        {
            Write("anna@example.com", "meeting", new { Subject = "Review", Start = start, End = start.AddHours(1), Location = "Room 1" });
            var service = Service("anna@example.com");
            var appointment = AppointmentBase.Bind(service, new ItemId("meeting"), AppointmentProperties.ExtendedProperties);

            var field = AppointmentLocationField.Get(appointment);
            Assert.Equal(new[] { "Room 1 " }, field.Locations.Select(l => l.DisplayName + " " + l.EmailAddress));
            field.Locations[0] = new AppointmentLocationDetails { DisplayName = "Room 2", EmailAddress = "room2@example.com" };
            field.Update(appointment);
            appointment.Update(ConflictResolutionMode.AlwaysOverwrite, SendInvitationsOrCancellationsMode.SendToNone);

            var stored = JObject.Parse(File.ReadAllText(Path.Combine(root, "anna@example.com", "Calendar", "meeting.json")));
            Assert.Equal("room2@example.com", (string)stored["EnhancedLocation"]["PersonaPostalAddress"]["Uri"]);
            var readBack = AppointmentLocationField.Get(AppointmentBase.Bind(service, new ItemId("meeting"), AppointmentProperties.ExtendedProperties));
            Assert.Equal(new[] { "Room 2 room2@example.com" }, readBack.Locations.Select(l => l.DisplayName + " " + l.EmailAddress));
        }

        [Fact]
        public void FreeBusyOverAWindowShowsABusyAndATentativeItem()
        {
            Write("room@example.com", "busy", new { Subject = "Busy", Start = start, End = start.AddHours(1) });
            Write("room@example.com", "tentative", new { Subject = "Maybe", Start = start.AddHours(2), End = start.AddHours(3), LegacyFreeBusyStatus = "Tentative" });
            var period = DateTimeRangeWithZone.FromUtc(start, start.AddHours(4), TimeZoneInfo.Utc);

            var results = Service(null).GetUserAvailability(new[] { new AttendeeInfo("room@example.com") }, new TimeWindow(period.StartUtc, period.EndUtc), AvailabilityData.FreeBusy);

            var descriptor = results.AttendeesAvailability[0].AsFreeBusyDescriptor(period, 60);
            // One hour a character: busy (2), free (0), tentative (1), free.
            Assert.Equal("2010", descriptor.FreeBusyString);
        }

        static EnhancedExchangeServiceWrapper Service(string mailbox)
        {
            var service = new EnhancedExchangeServiceWrapper(new ExchangeService(ExchangeVersion.Exchange2013_SP1, TimeZoneInfo.Utc))
            {
                Url = new Uri("https://mail.example.com/EWS/Exchange.asmx")
            };
            if (mailbox != null) service.Impersonate(mailbox);
            return service;
        }

        void Write(string mailbox, string id, object item)
        {
            var folder = Directory.CreateDirectory(Path.Combine(root, mailbox, "Calendar")).FullName;
            File.WriteAllText(Path.Combine(folder, id + ".json"), JsonConvert.SerializeObject(item));
        }
    }
}
