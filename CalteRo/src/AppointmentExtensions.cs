/*
 * Extension methods that turn EWS appointments into zoned times, UTC periods, identifiers and
 * participant descriptors, and that find the master or a single occurrence of a recurring series.
 * Most time values pass through one zone resolution chain: GetTimeZoneSafely tries the start or
 * end zone, then the appointment's TimeZone string, then UTC, and LookupAppointmentTimeZone maps
 * the result onto a system zone. GetStartTimeZone and GetEndTimeZone follow a separate path, which
 * reads StartTimeZone only when the server is newer than Exchange 2007 SP1 or the property is
 * loaded. LoadOccurrence relies on LoadRecurrenceMaster and GetOccurrenceIndex to turn an original
 * start time into a 1-based occurrence index before binding.
 */
using System;
using System.Linq;
using ExchangeWebServicesAbstractions;
using Microsoft.Exchange.WebServices.Data;
using QuabeLio.Descriptors;
using SyreTor.Outlook;

namespace CalteRo
{
    public static class AppointmentExtensions
    {
        /// <summary>
        /// Builds an appointment's identity from its EWS unique id and cleaned global object id.
        /// The original occurrence start is filled only when GetOriginalOccurrenceStartUtc returns
        /// a value, and is then tagged with the zone from GetTimeZoneSafely; otherwise it stays
        /// null.
        /// </summary>
        public static AppointmentId GetAppointmentId(this AppointmentBase appointment)
        {
            DateTimeWithZone? originalOccurrenceStartTimeWithZone = null;
            DateTime? originalOccurrenceStartTime = appointment.GetOriginalOccurrenceStartUtc(true);
            if (originalOccurrenceStartTime != null)
            {
                originalOccurrenceStartTimeWithZone = DateTimeWithZone.FromUtc(originalOccurrenceStartTime.Value, appointment.GetTimeZoneSafely());
            }

            return new AppointmentId
                   {
                       EntryId = appointment.Id.UniqueId,
                       GlobalAppointmentId = appointment.GetCleanGlobalObjectId(),
                       OriginalOccurrenceStartTime = originalOccurrenceStartTimeWithZone
                   };
        }

        /// <summary>
        /// Delegates to the id's own HasId, so the matching rule lives in ExchangeAppointmentId.
        /// </summary>
        public static bool HasId(this AppointmentBase appointment, ExchangeAppointmentId id)
        {
            return id.HasId(appointment);
        }

        /// <summary>
        /// Returns Start paired with the start time zone. A Start of kind Utc is taken as is, and
        /// any other kind is read as wall-clock time in that zone, so 09:00 in a zone at UTC+2 with
        /// no daylight saving becomes 07:00 UTC.
        /// </summary>
        public static DateTimeWithZone ZonedStart(this AppointmentBase appointment)
        {
            var timeZone = appointment.GetStartTimeZone();
            var startUtc = appointment.Start.Kind == DateTimeKind.Utc
                               ? appointment.Start
                               : TimeZoneInfo.ConvertTimeToUtc(appointment.Start, timeZone);

            return DateTimeWithZone.FromUtc(startUtc, timeZone);
        }

        /// <summary>
        /// Sets End from a UTC instant by converting it to the wall-clock time of a zone; which
        /// zone is used depends on the requested server version.
        /// </summary>
        public static void UpdateEndTime(this AppointmentBase appointment,
                                         DateTime endTimeUtc)
        {
            // Only an exact match with Exchange2007_SP1 takes this branch; every other requested
            // version uses EndTimeZone.
            if (appointment.Service.RequestedServerVersion == ExchangeVersion.Exchange2007_SP1)
            {
                // On older versions of Exchange we need to compute local appointment
                // end time. The untestd assumption here is that the appointment's time
                // zone corresponds to its end time zone and that this is an acceptable
                // approximation.

                var timeZone = TimeZoneInfoHelper.FindSystemTimeZoneByIdOrDisplayName(appointment.TimeZone);
                if (timeZone == null)
                {
                    Tallerel.Log.Info(Tallerel.UncategorizedLogEvents.Uncategorized_863,"TimeZone '" + appointment.TimeZone + "' was not found");
                }
                // If the lookup returned null, the appointment's zone as GetTimeZoneSafely finds it
                // (UTC at the last) is used instead.
                appointment.StartTimeZone = timeZone ?? appointment.GetTimeZoneSafely();
                // End is written as local time in the StartTimeZone just assigned, so 15:00 UTC
                // with a zone at UTC+1 and no daylight saving gives 16:00.
                appointment.End = DateTimeWithZone.FromUtc(endTimeUtc, appointment.StartTimeZone).LocalTime;
            }
            else
            {
                // Assume we are talking to a version of Exchange where we can update 
                // the appointment's end time in UTC.
                appointment.End = DateTimeWithZone.FromUtc(endTimeUtc, appointment.EndTimeZone).LocalTime;
            }
        }
        
        /// <summary>
        /// Returns the occurrence of the series whose original start equals the given time, or null
        /// when no occurrence starts there, and throws for orphaned or non-recurring appointments.
        /// A master is used directly, while any other member of the series first loads its master.
        /// </summary>
        public static AppointmentBase LoadOccurrence(this AppointmentBase appointment,  DateTime originalOccurrenceStartTime)
        {
            if (appointment.IsOrphaned() || !appointment.IsRecurrence())
            {
                throw new InvalidOperationException("The appointment does represent a recurring appointment");
            }

            var masterAppointment = appointment.AppointmentType == AppointmentType.RecurringMaster ? appointment : LoadRecurrenceMaster(appointment);
            var occurrenceIndex = GetOccurrenceIndex(masterAppointment, originalOccurrenceStartTime);
            if (occurrenceIndex >= 0)
            {
                // BindToOccurrence takes the 1-based index that GetOccurrenceIndex produced.
                return AppointmentBase.BindToOccurrence(appointment.Service, masterAppointment.Id, occurrenceIndex);
            }
            else
            {
                return null;
            }
            
        }

        /// <summary>
        /// Returns the series master with the recurring property set loaded. A master is rebound to
        /// fetch those properties, and an occurrence or exception is bound to its master through
        /// the service.
        /// </summary>
        public static AppointmentBase LoadRecurrenceMaster(this AppointmentBase appointment)
        {
            if (appointment.IsOrphaned() || !appointment.IsRecurrence())
            {
                throw new InvalidOperationException("The appointment does represent a recurring appointment");
            }

            if (appointment.AppointmentType == AppointmentType.RecurringMaster)
            {
                return AppointmentBinder.Bind(appointment, AppointmentProperties.RecurringProperties);
            }
            return AppointmentBase.BindToRecurringMaster(appointment.Service,
                                                     appointment.Id,
                                                     AppointmentProperties.RecurringProperties);
        }

        /// <summary>
        /// Resolves the appointment's zone without throwing. An exception from reading
        /// StartTimeZone or EndTimeZone, or from the TimeZone string lookup, falls through to the
        /// next source, and UTC is the last resort. The result always goes through
        /// LookupAppointmentTimeZone, so it is a system zone or UTC.
        /// </summary>
        public static TimeZoneInfo GetTimeZoneSafely(this AppointmentBase appointment)
        {
            TimeZoneInfo timeZone;
            try
            {
                // StartTimeZone wins over EndTimeZone when both are set.
                timeZone = appointment.StartTimeZone ?? appointment.EndTimeZone;
            }
            catch (Exception)
            {
                timeZone = null;
            }

            if (timeZone == null)
            {
                try
                {
                    timeZone = TimeZoneInfoHelper.FindSystemTimeZoneByIdOrDisplayName(appointment.TimeZone);
                    if (timeZone == null)
                    {
                        Tallerel.Log.Info(Tallerel.UncategorizedLogEvents.Uncategorized_864,string.Format(@"Using UTC as appointment time zone as the desired time zone '{0}' could be found", appointment.TimeZone));
                        timeZone = TimeZoneInfo.Utc;
                    }
                }
                catch (Exception)
                {
                    timeZone = TimeZoneInfo.Utc;
                }
            }

            return LookupAppointmentTimeZone(timeZone);
        }

        /// <summary>
        /// Maps a zone onto the matching system zone, and a TimeZoneNotFoundException is logged and
        /// turned into UTC. GetTimeZoneSafely never passes null here, because its fallbacks end in
        /// UTC.
        /// </summary>
        private static TimeZoneInfo LookupAppointmentTimeZone(TimeZoneInfo desiredTimeZone)
        {
            if (desiredTimeZone == null)
            {
                throw new ArgumentNullException("desiredTimeZone");
            }

            try
            {
                return TimeZoneInfoHelper.FindAsSystemTimeZone(desiredTimeZone);
            }
            catch (TimeZoneNotFoundException exception)
            {
                Tallerel.Log.Error(Tallerel.UncategorizedLogEvents.Uncategorized_778, string.Format(@"Using UTC as appointment time zone as the desired time zone '{0}' could not be found: {1}", desiredTimeZone.Id, exception.Message));
                return TimeZoneInfo.Utc;
            }
        }

        /// <summary>
        /// The UTC bounds come from the separate start and end zones, while the returned range is
        /// tagged with the zone from GetTimeZoneSafely, which may be a different one.
        /// </summary>
        public static DateTimeRangeWithZone GetAppointmentPeriod(this AppointmentBase appointment)
        {
            var timeZone = appointment.GetTimeZoneSafely();
            var utcPeriod = appointment.GetUtcAppointmentPeriod();
            return DateTimeRangeWithZone.FromUtc(utcPeriod.Start, utcPeriod.End, timeZone);
        }

        /// <summary>
        /// Converts Start and End to UTC, each with its own zone, and leaves values already of kind
        /// Utc unchanged. For example, a start of 09:00 in a UTC+2 zone and an end of 10:00 in a
        /// UTC+0 zone give 07:00 to 10:00 UTC.
        /// </summary>
        public static DateTimeRange GetUtcAppointmentPeriod(this AppointmentBase appointment)
        {
            var startTimeZone = appointment.GetStartTimeZone();
            var endTimeZone = appointment.GetEndTimeZone();

            var startUtc = appointment.Start.Kind == DateTimeKind.Utc
                               ? appointment.Start
                               : TimeZoneInfo.ConvertTimeToUtc(appointment.Start, startTimeZone);
            var endUtc = appointment.End.Kind == DateTimeKind.Utc
                             ? appointment.End
                             : TimeZoneInfo.ConvertTimeToUtc(appointment.End, endTimeZone);
            return new DateTimeRange(startUtc, endUtc);
        }

        /// <summary>
        /// Turns an attendee into a participant descriptor. A missing routing type counts as SMTP;
        /// an SMTP address fills SmtpAddress and any other fills ExchangeAddress, leaving the other
        /// one null. A name that PersonName cannot parse leaves both name parts empty, a missing
        /// response type becomes Unknown, and Company is always empty.
        /// </summary>
        internal static ParticipantDescriptor CreateParticipantDescriptor(this Attendee attendee)
        {
            string routingType = attendee.RoutingType;
            if (string.IsNullOrEmpty(routingType))
                routingType = "SMTP";

            string smtpAddress = null;
            string exchangeAddress = null;
            if (routingType == "SMTP")
            {
                smtpAddress = attendee.Address;
            }
            else
            {
                exchangeAddress = attendee.Address;
            }            

            var firstname = String.Empty;
            var lastname = String.Empty;
            Tallerel.PersonName displayName;
            if (Tallerel.PersonName.TryParse(attendee.Name, out displayName))
            {
                firstname = displayName.FirstName;
                lastname = displayName.LastName;
            }

            var responseType = ParticipantResponseType.Unknown;
            if (attendee.ResponseType.HasValue)
            {
                responseType =  attendee.ResponseType.Value;
            }

            return new ParticipantDescriptor
                       {
                           SmtpAddress = smtpAddress,
                           ExchangeAddress = exchangeAddress,
                           Firstname = firstname,
                           Lastname = lastname,
                           Company = "",
                           ResponseType = responseType
                       };
        }

        /// <summary>
        /// Walks the master's parsed recurrence, converts each occurrence start to UTC in the
        /// master's zone and returns the 1-based position of the start equal to the given time, so
        /// the time must express UTC. With occurrences at 09:00 UTC on three days, day two at 09:00
        /// gives 2. Day two at 10:00 passes days one and two, meets the later start on day three,
        /// breaks and gives -1.
        /// </summary>
        internal static int GetOccurrenceIndex(this AppointmentBase masterAppointment, DateTime originalOccurrenceStartTime)
        {
            if (masterAppointment.AppointmentType != AppointmentType.RecurringMaster)
            {
                throw new InvalidOperationException("The appointment does not represent a recurrence");
            }

            var appointmentTimeZone = masterAppointment.GetTimeZoneSafely();

            var recurrence = AppointmentResolver.CreateOriginalRecurrenceDescriptor(masterAppointment, appointmentTimeZone);
            var recurrenceRanges = new OutlookRecurrencePatternParser().ParseRecurrence(recurrence, true);

            var occurrenceIndex = 1; // Occurrence index starts at 1 - not 0 
            foreach (var startTimeUtc in recurrenceRanges.Select(p => p.Start.InTimeZone(appointmentTimeZone).UtcTime))
            {
                if (startTimeUtc == originalOccurrenceStartTime)
                {
                    return occurrenceIndex;
                }
                // The loop stops at the first start later than the target, treating the sequence
                // as ordered by start.
                if (startTimeUtc > originalOccurrenceStartTime)
                {
                    break;
                }

                occurrenceIndex++;
            }

            return -1;
        }

        /// <summary>
        /// Resolves the zone used to read Start. StartTimeZone is read only when the requested
        /// version is newer than Exchange 2007 SP1 or the property was loaded; otherwise, or when
        /// it is null, the TimeZone string is looked up by id or display name. Unlike
        /// GetTimeZoneSafely, exceptions from FindAsSystemTimeZone reach the caller.
        /// </summary>
        private static TimeZoneInfo GetStartTimeZone(this AppointmentBase appointment)
        {
            TimeZoneInfo desiredTimeZone = null;
            if (appointment.Service.RequestedServerVersion > ExchangeVersion.Exchange2007_SP1
                || appointment.GetLoadedPropertyDefinitions().Contains(AppointmentSchema.StartTimeZone))
            {
                desiredTimeZone = appointment.StartTimeZone;
            }

            if (desiredTimeZone == null && appointment.TimeZone != null)
            {
                desiredTimeZone = TimeZoneInfoHelper.FindSystemTimeZoneByIdOrDisplayName(appointment.TimeZone);
            }

            if (desiredTimeZone != null)
            {
                return TimeZoneInfoHelper.FindAsSystemTimeZone(desiredTimeZone);
            }

            // Without any known zone the start is taken as UTC, as GetTimeZoneSafely does.
            return TimeZoneInfo.Utc;
        }

        /// <summary>
        /// End uses the start zone on Exchange 2007 SP1 or when EndTimeZone is null; otherwise
        /// EndTimeZone is mapped to a system zone.
        /// </summary>
        private static TimeZoneInfo GetEndTimeZone(this AppointmentBase appointment)
        {
            if (appointment.Service.RequestedServerVersion == ExchangeVersion.Exchange2007_SP1
                || appointment.EndTimeZone == null)
            {
                return appointment.GetStartTimeZone();
            }

            return TimeZoneInfoHelper.FindAsSystemTimeZone(appointment.EndTimeZone);
        }
    }
}
