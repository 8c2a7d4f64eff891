using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using CalteRo;
using ExchangeBookingSyncService.Configuration;
using Newtonsoft.Json;
using QuabeLio.Descriptors;
using Tallerel.Interchange.Messaging;
using Tallerel.Messaging;
using Xunit;
using ChangeType = Microsoft.Exchange.WebServices.Data.ChangeType;

namespace ExchangeBookingSyncService.Tests
{
    /// <summary>
    /// The calendar monitoring job (App's own wiring) against the SQL Server stand-in, RabbitMQ (.ci/rabbitmq)
    /// and a stand-in Exchange store in a temporary folder; then the rules IsSyncRequired rests on.
    /// </summary>
    [Collection("SQL Server stand-in")]
    public class CalendarMonitoringJobTests : IDisposable
    {
        /// <summary>
        /// This value is written both as the reservation's outlook_entry_id and as the stored
        /// item's CleanGlobalObjectId, which ties the item to the booking; the IsSyncRequired tests
        /// also use it as each meeting's iCalUid.
        /// </summary>
        private const string GlobalId = "040000008200E00074C5B7101A82E00800000000A1B2C3D4";
        private static readonly ParticipantDescriptor Organizer = new ParticipantDescriptor { SmtpAddress = "alice@example.com", ResponseType = ParticipantResponseType.Organizer };
        private static readonly ParticipantDescriptor Invitee = new ParticipantDescriptor { SmtpAddress = "bob@example.com", ResponseType = ParticipantResponseType.Accepted };
        /// <summary>
        /// Unique to each test instance; it names the message queues through the configuration row,
        /// and Dispose deletes the queues built from it.
        /// </summary>
        private readonly string _prefix = "tests" + Guid.NewGuid().ToString("N");
        private readonly string _store = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        private readonly SqlServerStandIn _standIn;

        /// <summary>
        /// xUnit builds a new instance for each test, so each test starts from a recreated booking
        /// database and its own store folder.
        /// </summary>
        public CalendarMonitoringJobTests(SqlServerStandIn standIn)
        {
            _standIn = standIn;
            _standIn.DropBookingDatabase();
            _standIn.CreateBookingDatabase();
            Environment.SetEnvironmentVariable("EWS_STANDIN_STORE", _store);
        }

        /// <summary>
        /// Polls every 100 ms for up to 30 seconds and returns the first non-null result, else
        /// throws TimeoutException; callers turn a condition into the monitor or null.
        /// </summary>
        private static T WaitFor<T>(Func<T> probe) where T : class
        {
            for (var watch = System.Diagnostics.Stopwatch.StartNew(); watch.Elapsed < TimeSpan.FromSeconds(30); Thread.Sleep(100))
            {
                var result = probe();
                if (result != null) return result;
            }
            throw new TimeoutException();
        }

        [Fact]
        public async Task A_changed_appointment_of_a_monitored_organiser_sends_a_sync_request_and_an_unchanged_one_none()
        {
            // Today's midnight plus seven days and nine hours, UTC, so the appointment lies in the
            // future.
            var start = DateTime.UtcNow.Date.AddDays(7).AddHours(9);
            // owner_user_id 7 is what the update request later reports as PrincipalId; both
            // participants are flagged as Outlook participants, matching the item's organizer and
            // attendee.
            _standIn.Execute(@"INSERT INTO [configuration] ([fieldname], [fieldvalue]) VALUES ('MessageQueuePrefix', @prefix);
INSERT INTO [EwsServiceAccount] ([Id], [Url], [Version], [UserName], [Password]) VALUES (1, 'https://exchange.example.com/EWS/Exchange.asmx', 'Exchange2016', 'svc@example.com', 'secret');
INSERT INTO [reservation] ([reservation_id], [outlook_entry_id], [owner_user_id], [start_time], [end_time], [name], [ExchangeOrganizerSmtpAddress]) VALUES (1, @globalId, 7, @start, @end, 'Planning', 'alice@example.com');
INSERT INTO [participant] ([participant_id], [email], [is_outlook_participant]) VALUES (1, 'alice@example.com', 1), (2, 'bob@example.com', 1);
INSERT INTO [reservationparticipant] ([reservation_id], [participant_id]) VALUES (1, 1), (1, 2);", new { prefix = _prefix, globalId = GlobalId, start, end = start.AddHours(1) });
            // Called after the inserts, so the non-public refresh runs with the service account
            // row already in place.
            typeof(Config).GetMethod("RefreshEwsConfiguration", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
            var calendar = Directory.CreateDirectory(Path.Combine(_store, "alice@example.com", "Calendar")).FullName;
            // The single file in alice's Calendar folder stands for the appointment.
            var file = Path.Combine(calendar, "AAMk1.json");
            // Rewrites the item with the given subject and location, keeping the booking's times,
            // organizer and accepted attendee.
            void Write(string subject, string location) => File.WriteAllText(file, JsonConvert.SerializeObject(new
            {
                Subject = subject, Start = start, End = start.AddHours(1), Location = location, CleanGlobalObjectId = GlobalId,
                Organizer = new { Address = "alice@example.com" }, RequiredAttendees = new[] { new { Address = "bob@example.com", ResponseType = "Accept" } }
            }));
            // The item starts out matching the reservation, so the initial sync has nothing to
            // send.
            Write("Planning", null);

            // App's manager is the process's own, and App's start-up test starts it as well: each start finds it not started.
            var manager = (CalendarMonitorManager)typeof(App).GetProperty("MonitorManager", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            var isMonitoring = typeof(CalendarMonitorManager).GetField("_isMonitoring", BindingFlags.NonPublic | BindingFlags.Instance);
            isMonitoring.SetValue(manager, false);
            // Filled from the queue's MessageReceived event and drained on the test thread by
            // TryTake with a timeout.
            var received = new BlockingCollection<SyncRequestMessage>();
            using (var requests = SimpleMessageQueue.MessagesFor<SyncRequestMessage>(_prefix))
            {
                requests.MessageReceived += (sender, args) => received.Add(args.Message);
                await new App().RunAsync(CancellationToken.None);

                // Ready once its initial sync (of an appointment that matches the meeting) has run.
                var monitor = WaitFor(() => manager.GetMonitors().SingleOrDefault(m => m.IsReady));
                try
                {
                    // The location is not compared, so this change still matches; its sync must have run before the next.
                    var syncState = monitor.State.CalendarSyncState.State;
                    Write("Planning", "Room 1");
                    // A matching change sends no message, so the changed sync state is the only
                    // sign it ran; without this wait, a request from the subject change below
                    // could not be told apart from this one.
                    WaitFor(() => monitor.State.CalendarSyncState.State != syncState ? monitor : null);

                    // Changing the subject breaks the match, so this is the first write that
                    // should send a request.
                    Write("Planning (moved)", "Room 1");
                    Assert.True(received.TryTake(out var update, TimeSpan.FromSeconds(30)), "no sync request arrived");
                    // 7 is the reservation's owner_user_id.
                    Assert.Equal(7, update.PrincipalId);
                    Assert.Equal(SyncAction.Update, update.Request.Action);
                    Assert.Equal("Planning (moved)", update.Request.Appointment.Subject);

                    // Moving the file into DeletedItems counts as deleting the item, and the
                    // delete request names the booking by its global id.
                    File.Move(file, Path.Combine(Directory.CreateDirectory(Path.Combine(_store, "alice@example.com", "DeletedItems")).FullName, "AAMk1.json"));
                    Assert.True(received.TryTake(out var delete, TimeSpan.FromSeconds(30)), "no sync request arrived");
                    Assert.Equal(SyncAction.Delete, delete.Request.Action);
                    Assert.Equal(GlobalId, delete.Request.Appointment.Id.GlobalAppointmentId);

                    // A sync that fails sends the monitor to the error queue.
                    monitor.State.CalendarSyncState = CalendarSyncState.Record("not a sync state", DateTime.UtcNow);
                    // Any change now starts a sync that has to read the unreadable state.
                    Write("Planning", null);
                    WaitFor(() => manager.IsInErrorQueue(monitor) ? monitor : null);
                    // A monitor in the error queue is no longer ready, and its error carries the
                    // Exchange reason.
                    Assert.False(monitor.IsReady);
                    Assert.Equal("ErrorInvalidSyncStateData", monitor.State.Error.Reason);

                    // A change that can't be stored in the id map fails the sync, whose state is then not recorded.
                    Directory.CreateDirectory(Path.Combine(_store, "bob@example.com", "Calendar"));
                    var bobAccount = ExchangeAccount.AssumeResolved("bob@example.com");
                    manager.AddMonitor(bobAccount, new CalendarMonitoringOptions());
                    var bob = manager.GetMonitorFor(bobAccount);
                    // Waits for bob's initial sync so that the state taken next is settled.
                    WaitFor(() => bob.IsReady ? bob : null);
                    var bobSyncState = bob.State.CalendarSyncState.State;
                    // Without this table, the id of the copied item cannot be stored.
                    _standIn.Execute("DROP TABLE [ExchangeAppointmentId];");
                    // The copy of alice's item is a new item in bob's calendar, so its sync must
                    // store an id.
                    File.Copy(file, Path.Combine(_store, "bob@example.com", "Calendar", "AAMk2.json"));
                    WaitFor(() => manager.IsInErrorQueue(bob) ? bob : null);
                    Assert.Equal(bobSyncState, bob.State.CalendarSyncState.State);

                    // Removing an account that is no longer monitored does nothing.
                    manager.RemoveMonitor(bobAccount);
                    manager.RemoveMonitor(bobAccount);
                }
                finally
                {
                    // Runs even when an assertion fails, so the process-wide manager keeps no
                    // monitor, is marked as not started for the start-up test, and the shared
                    // message queue is released.
                    manager.RemoveMonitor(monitor.Account);
                    isMonitoring.SetValue(manager, false);
                    Messaging.MessageQueue.Instance.Dispose();
                }
            }
        }

        /// <summary>
        /// Looked up by full type name with non-public static binding; if either name changes this
        /// field is null and every call below throws.
        /// </summary>
        private static readonly MethodInfo IsSyncRequiredMethod = typeof(App).Assembly.GetType("ExchangeBookingSyncService.OrganizerAppointmentChangedHandler").GetMethod("IsSyncRequired", BindingFlags.NonPublic | BindingFlags.Static);

        /// <summary>
        /// Passes alice as the account, the appointment wrapped by AppointmentInstance.Create, and
        /// the meetings as one array.
        /// </summary>
        private static bool IsSyncRequired(ChangeType changeType, AppointmentDescriptor appointment, params MeetingMetaData[] meetings)
        {
            return (bool)IsSyncRequiredMethod.Invoke(null, new object[] { ExchangeAccount.AssumeResolved("alice@example.com"), changeType, AppointmentInstance.Create(appointment), meetings });
        }

        /// <summary>
        /// 7 January 2030 is a Monday, the day the weekly pattern below runs on.
        /// </summary>
        private static readonly DateTime Start = new DateTime(2030, 1, 7, 9, 0, 0, DateTimeKind.Utc);

        /// <summary>
        /// The deleted form has no participants and sets IsDeleted; both forms share GlobalId and
        /// the 09:00 to 10:00 UTC period.
        /// </summary>
        private static AppointmentDescriptor Appointment(RecurrenceDescriptor recurrence = null, bool deleted = false) => new AppointmentDescriptor
        {
            Id = new AppointmentId { GlobalAppointmentId = GlobalId },
            Owner = Organizer,
            Definition = new AppointmentDefinition { Subject = "Planning", IsPublic = true, Participants = deleted ? null : new[] { Organizer, Invitee }, Period = DateTimeRangeWithZone.FromUtc(Start, Start.AddHours(1), TimeZoneInfo.Utc) },
            Recurrence = recurrence,
            IsDeleted = deleted
        };

        /// <summary>
        /// By default the meeting matches Appointment() in every field compared; originalStart
        /// tells which occurrence of a series the meeting stands for.
        /// </summary>
        private static MeetingMetaData Meeting(DateTime start, DateTime? originalStart = null, bool deleted = false, string iCalUid = GlobalId)
        {
            var meeting = new MeetingMetaData { ICalUid = iCalUid, OrganizerSmtpAddress = "alice@example.com", Subject = "Planning", StartUtc = start, EndUtc = start.AddHours(1), OriginalOccurenceStartUtc = originalStart, IsDeleted = deleted };
            meeting.Participants.AddRange(new[] { Organizer, Invitee });
            return meeting;
        }

        [Fact]
        public void A_single_appointment_needs_a_sync_unless_its_one_meeting_matches_and_a_delete_unless_the_meeting_is_deleted()
        {
            // One matching meeting needs no sync.
            Assert.False(IsSyncRequired(ChangeType.Update, Appointment(), Meeting(Start)));
            // Each mismatch needs a sync: times an hour later, no iCalUid to tie the meeting to
            // the appointment, or two meetings for one single appointment.
            Assert.True(IsSyncRequired(ChangeType.Update, Appointment(), Meeting(Start.AddHours(1))));
            Assert.True(IsSyncRequired(ChangeType.Update, Appointment(), Meeting(Start, iCalUid: null)));
            Assert.True(IsSyncRequired(ChangeType.Update, Appointment(), Meeting(Start), Meeting(Start)));

            // For a delete, only a meeting that is already deleted spares the sync.
            Assert.True(IsSyncRequired(ChangeType.Delete, Appointment(deleted: true), Meeting(Start)));
            Assert.False(IsSyncRequired(ChangeType.Delete, Appointment(deleted: true), Meeting(Start, deleted: true)));
        }

        [Fact]
        public void A_series_needs_a_sync_unless_each_occurrence_moved_or_deleted_has_its_matching_meeting()
        {
            // Weekly, three occurrences: the second moved by two hours, the third deleted.
            var second = DateTimeWithZone.FromUtc(Start.AddDays(7), TimeZoneInfo.Utc);
            var third = DateTimeWithZone.FromUtc(Start.AddDays(14), TimeZoneInfo.Utc);
            // NumberOfOccurrences 3 bounds the series, so a fourth meeting has no occurrence to
            // match.
            var recurrence = new RecurrenceDescriptor
            {
                RecurrenceType = RecurrenceType.Weekly, DayOfWeekMask = DaysOfWeek.Monday, Interval = 1, Duration = 60, NumberOfOccurrences = 3,
                StartTime = new DateTime(1899, 12, 30, 9, 0, 0).InTimeZone(TimeZoneInfo.Utc), EndTime = new DateTime(1899, 12, 30, 10, 0, 0).InTimeZone(TimeZoneInfo.Utc),
                PatternStartDate = Start.Date.InTimeZone(TimeZoneInfo.Utc),
                Exceptions = new[]
                {
                    new AppointmentOccurrenceDescriptor { IsException = true, OriginalStartTime = second, Subject = "Planning", IsPublic = true, Participants = new[] { Organizer, Invitee }, Period = new DateTimeRangeWithZone(second.Add(TimeSpan.FromHours(2)), second.Add(TimeSpan.FromHours(3))) },
                    new AppointmentOccurrenceDescriptor { IsException = true, IsDeleted = true, OriginalStartTime = third, Subject = "Planning", IsPublic = true, Period = new DateTimeRangeWithZone(third, third.Add(TimeSpan.FromHours(1))) }
                }
            };
            // Meetings are tied to occurrences by their original start; the moved meeting keeps
            // Start plus 7 days as its original start but runs two hours later.
            var first = Meeting(Start, Start);
            var moved = Meeting(Start.AddDays(7).AddHours(2), Start.AddDays(7));
            var deleted = Meeting(Start.AddDays(14), Start.AddDays(14), deleted: true);

            // Every exception has its matching meeting, so no sync is needed.
            Assert.False(IsSyncRequired(ChangeType.Update, Appointment(recurrence), first, moved, deleted));
            // Each of the next three breaks one thing: the second meeting still at its unmoved
            // time, the third meeting not deleted, or an extra occurrence after the third.
            Assert.True(IsSyncRequired(ChangeType.Update, Appointment(recurrence), first, Meeting(Start.AddDays(7), Start.AddDays(7)), deleted));
            Assert.True(IsSyncRequired(ChangeType.Update, Appointment(recurrence), first, moved, Meeting(Start.AddDays(14), Start.AddDays(14))));
            Assert.True(IsSyncRequired(ChangeType.Update, Appointment(recurrence), first, moved, deleted, Meeting(Start.AddDays(21), Start.AddDays(21))));
            // The deleted third occurrence has no meeting of its own; the booking's deleted one is elsewhere.
            Assert.False(IsSyncRequired(ChangeType.Update, Appointment(recurrence), first, moved, Meeting(Start.AddDays(21), Start.AddDays(21), deleted: true)));

            // Once the series has no end, the same meetings that matched before now give true.
            recurrence.IsInfiniteRecurrence = true;
            Assert.True(IsSyncRequired(ChangeType.Update, Appointment(recurrence), first, moved, deleted));
        }

        public void Dispose()
        {
            // Unset so that a later test does not inherit this store.
            Environment.SetEnvironmentVariable("EWS_STANDIN_STORE", null);
            if (Directory.Exists(_store)) Directory.Delete(_store, true);
            foreach (var type in new[] { nameof(MeetingNotificationMessage), nameof(SyncRequestMessage) })
            {
                // Deletes the private MSMQ queues built from the prefix, one per message type,
                // where the run created them.
                if (System.Messaging.MessageQueue.Exists(@".\private$\" + _prefix + "." + type)) System.Messaging.MessageQueue.Delete(@".\private$\" + _prefix + "." + type);
            }
        }
    }
}
