/*
 * Exercises the service's message queues end to end. A JSON MeetingNotificationMessage sent onto
 * the private queue named from a per-instance prefix reaches BookingMeetingChangedHandler, which
 * updates MeetingCache and CalendarMonitorManager. IssueSyncSyncRequest puts a SyncRequestMessage
 * on the sending queue, but only while dry run is off. Dispose deletes both prefixed queues after
 * each test.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Text;
using CalteRo;
using ExchangeBookingSyncService.Configuration;
using ExchangeBookingSyncService.Ews;
using ExchangeBookingSyncService.Messaging;
using QuabeLio.Descriptors;
using Tallerel.Interchange.Messaging;
using Tallerel.Messaging;
using Tallerel.Serialization;
using Xunit;
using ChangeType = Microsoft.Exchange.WebServices.Data.ChangeType;

namespace ExchangeBookingSyncService.Tests
{
    /// <summary>
    /// The service's message queues over RabbitMQ on localhost (.ci/rabbitmq). In the SQL Server stand-in's
    /// collection because Config loads the EWS accounts from the booking database and dry-run is switched here.
    /// </summary>
    [Collection("SQL Server stand-in")]
    public class MessageQueueJobTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own queue names, which
        /// keeps runs apart.
        /// </summary>
        private readonly string _prefix = "tests" + Guid.NewGuid().ToString("N");

        [Fact]
        public void A_booking_notification_updates_the_meeting_cache_and_monitors_the_organiser_of_a_coming_meeting_without_resources()
        {
            var now = DateTime.UtcNow;
            var cache = new MeetingCache(() => Enumerable.Empty<MeetingMetaData>());
            var handled = new BlockingCollection<MeetingNotificationMessage>();
            // The account resolver returns null and the settings provider is built from nulls. The
            // test only reads which organisers end up monitored.
            using (var monitors = new CalendarMonitorManager(new DefaultCalendarMonitorStateRepository("UserCalendarMonitor", DatabaseContext.CreateOpenedDbConnection), account => null, () => new DatabaseAppointmentIdMap(), new ExchangeUserSettingsProvider(() => null, null, null)))
            using (var queues = MessageQueue.Enable(_prefix))
            using (var booking = new System.Messaging.MessageQueue(@".\private$\" + _prefix + ".MeetingNotificationMessage"))
            {
                // Added before the collector lambda, so that, with the delegates called in order,
                // the cache and monitors have seen a message by the time it reaches handled.
                queues.MeetingNotificationReceived += new BookingMeetingChangedHandler(cache, monitors);
                queues.MeetingNotificationReceived += (sender, args) => handled.Add(args.Message);

                // Sends one notification as UTF-8 JSON on the raw queue and blocks for up to 20
                // seconds until it has been handled. The non-ASCII subject checks that the text
                // survives encoding. The meeting lasts one hour ending at endUtc and has one room
                // participant whose resource flag is the given value.
                void Notify(MessageChangeType changeType, int id, string organizer, DateTime endUtc, bool? resource)
                {
                    var meeting = new MeetingMetaData { Id = id, OrganizerSmtpAddress = organizer, Subject = "Grüße", StartUtc = endUtc.AddHours(-1), EndUtc = endUtc };
                    meeting.Participants.Add(new ParticipantDescriptor { SmtpAddress = "room@example.com", IsExchangeResource = resource });
                    var json = Serializer.JsonSerialize(new MeetingNotificationMessage { Meeting = meeting, ChangeType = changeType });
                    booking.Send(new System.Messaging.Message { BodyStream = new MemoryStream(Encoding.UTF8.GetBytes(json)) });
                    Assert.True(handled.TryTake(out var message, TimeSpan.FromSeconds(20)), "no notification arrived");
                    Assert.Equal("Grüße", message.Meeting.Subject);
                }

                Notify(MessageChangeType.Created, 1, "a@example.com", now.AddHours(2), false);
                Notify(MessageChangeType.Updated, 2, "b@example.com", now.AddHours(2), true);
                Notify(MessageChangeType.Created, 3, "c@example.com", now.AddHours(-1), null);
                Notify(MessageChangeType.Deleted, 2, "b@example.com", now.AddHours(2), true);
                Notify(MessageChangeType.Created, 4, "not an address", now.AddHours(2), false);

                Assert.Equal(new[] { 1, 3, 4 }, cache.GetAllMeetings().Select(m => m.Id).OrderBy(id => id));
                Assert.Equal(new[] { "a@example.com" }, monitors.GetMonitors().Select(m => m.SmtpAddress));
            }
        }

        [Fact]
        public void A_sync_request_arrives_on_the_sending_queue_and_none_is_sent_in_dry_run()
        {
            var account = ExchangeAccount.AssumeResolved("a@example.com");
            var descriptor = new AppointmentDescriptor
            {
                Id = new AppointmentId { GlobalAppointmentId = "040000008200E00074C5B7101A82E008" },
                Definition = new AppointmentDefinition { Subject = "Grüße", Period = DateTimeRangeWithZone.FromUtc(new DateTime(2030, 1, 7, 9, 0, 0, DateTimeKind.Utc), new DateTime(2030, 1, 7, 10, 0, 0, DateTimeKind.Utc), TimeZoneInfo.Utc) }
            };
            using (var queues = MessageQueue.Enable(_prefix))
            using (var booking = SimpleMessageQueue.MessagesFor<SyncRequestMessage>(_prefix))
            {
                // Dry run is reset in finally, so a throwing call can't leave it on for later
                // tests in the collection.
                var sync = Config.ReadSynchronizationConfiguration();
                sync.DryRun = true;
                try
                {
                    queues.IssueSyncSyncRequest(1, ChangeType.Update, descriptor, account);
                }
                finally
                {
                    sync.DryRun = false;
                }
                // Only this second request, sent with dry run off, should arrive. The first
                // message taken must therefore carry principal 2 and a Delete action.
                queues.IssueSyncSyncRequest(2, ChangeType.Delete, descriptor, account);

                var received = new BlockingCollection<SyncRequestMessage>();
                // The handler is subscribed after both sends. The message still has to be
                // received, so it must have waited on the queue.
                booking.MessageReceived += (sender, args) => received.Add(args.Message);

                Assert.True(received.TryTake(out var message, TimeSpan.FromSeconds(20)), "no sync request arrived");
                Assert.Equal(2, message.PrincipalId);
                Assert.Equal(SyncAction.Delete, message.Request.Action);
                Assert.Equal(descriptor.Id.GlobalAppointmentId, message.Request.Appointment.Id.GlobalAppointmentId);
                Assert.Equal(descriptor.Period.EndUtc, message.Request.Appointment.Period.EndUtc);
                Assert.Equal("Grüße", message.Request.Appointment.Subject);
            }
        }

        public void Dispose()
        {
            // Removes both queues named from this instance's prefix, whichever of the two tests
            // ran.
            foreach (var type in new[] { nameof(MeetingNotificationMessage), nameof(SyncRequestMessage) })
            {
                System.Messaging.MessageQueue.Delete(@".\private$\" + _prefix + "." + type);
            }
        }
    }
}
