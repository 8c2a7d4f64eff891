/*
 * Keeps the booking meeting cache in step with incoming meeting notifications, and starts calendar
 * monitoring for organizers of meetings that have not yet ended. Each notification first removes
 * the meeting from the cache or inserts or replaces it there. After that, a monitor is added only
 * if all of these hold: the organizer address is a valid e-mail, the meeting is not over, no
 * participant is an Exchange resource, and the organizer is not already monitored.
 */
using ExchangeBookingSyncService.Messaging;
using Tallerel;
using Tallerel.Composition;
using Tallerel.Utils;
using CalteRo;
using System.Linq;

namespace ExchangeBookingSyncService
{
    public class BookingMeetingChangedHandler : EventResponder<MeetingNotificationReceivedEventArgs>
    {
        private MeetingCache CachedMeetings { get; }
        private CalendarMonitorManager MonitorManager { get; }

        public BookingMeetingChangedHandler(MeetingCache meetingCache, CalendarMonitorManager monitorManager)
        {
            CachedMeetings = meetingCache;
            MonitorManager = monitorManager;
        }

        protected override void Handle(object sender, MeetingNotificationReceivedEventArgs args)
        {
            // Without a cache the whole notification is dropped, including any monitor setup.
            if (CachedMeetings == null)
            {
                return;
            }

            var meeting = args.Message.Meeting;
            var changeType = args.Message.ChangeType;
            Log.Info(UncategorizedLogEvents.Uncategorized_20, $"Received notification from TALLEREL BOOKING: {meeting} was {changeType.ToString().ToLower()}. Updating internal cache to reflect the change.");
            // Every change type other than Deleted is treated as an insert-or-replace keyed by the
            // meeting Id.
            if (changeType == Tallerel.Interchange.Messaging.MessageChangeType.Deleted)
            {
                CachedMeetings.Remove(meeting);
            }
            else
            {
                CachedMeetings.Update(meeting);
            }

            // Meetings that have already ended, or whose organizer address is not a valid e-mail
            // address, update the cache but never cause monitoring.
            if (meeting.EndUtc >= SystemTime.UtcNow() && EmailValidator.Default.IsValidEmail(meeting.OrganizerSmtpAddress))
            {
                var account = ExchangeAccount.AssumeResolved(meeting.OrganizerSmtpAddress);
                // A meeting with any Exchange resource participant never triggers a new monitor
                // here.
                var containsResource = meeting.Participants.Any(x => x.IsExchangeResource == true);
                if (!containsResource && !MonitorManager.IsMonitored(account))
                {
                    Log.Info(UncategorizedLogEvents.Uncategorized_21, $"The meeting organizer is currently not being monitored. Setting up a CalendarMonitor for user: {account.SmtpAddress}");
                    // The cut-off is midnight UTC of the current day, so a notification at 14:30
                    // UTC gives 00:00 UTC that same day.
                    MonitorManager.AddMonitor(account, new CalendarMonitoringOptions { InitialSyncCutOff = SystemTime.UtcNow().Date });
                }
            }
        }
    }
}
