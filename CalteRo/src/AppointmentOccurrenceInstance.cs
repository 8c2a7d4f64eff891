/*
 * Represents one occurrence of a recurring appointment, built by AppointmentInstance from a parent
 * instance and an occurrence descriptor. It adds the original start time and checks whether an
 * exception differs from its parent in time or in participants.
 */
using System;
using QuabeLio.Descriptors;
using SyreTor;
using SyreTor.Outlook;

namespace CalteRo
{
    public class AppointmentOccurrenceInstance : AppointmentInstance
    {
        private readonly AppointmentInstance _parent;
        public DateTimeWithZone OriginalStartTime { get; }
        public bool HasExceptionalPeriod
        {
            get
            {
                if (!IsOccurrenceException || IsDeleted) return false;
                var localPeriod = this.Period.ToLocalRange();
                // Example: the parent lasts 60 minutes and the original start is 10:00; an
                // exception moved to 14:00–15:00 differs from 10:00–11:00, so this is true. Both
                // ranges are compared in local time.
                var localMasterPeriod = new DateTimeRangeWithZone(this.OriginalStartTime, this.OriginalStartTime.Add(_parent.Period.DurationTimeSpan)).ToLocalRange();
                return localPeriod != localMasterPeriod;
            }
        }
        public bool HasExceptionalParticipants
        {
            get
            {
                if (!IsOccurrenceException || IsDeleted) return false;
                return !(Participants ?? new ParticipantDescriptor[0]).AreSameParticipantsAs(_parent.Participants ?? new ParticipantDescriptor[0]);
            }
        }

        internal AppointmentOccurrenceInstance(AppointmentInstance parent, ImmutableAppointmentId occurrenceAppointmentId, AppointmentOccurrenceDescriptor occurrence)
            : base(parent, occurrenceAppointmentId, occurrence)
        {
            // An id without an original start time is rejected, because OriginalStartTime is taken
            // from it.
            if (!occurrenceAppointmentId.OriginalOccurrenceStartTime.HasValue)
                throw new ArgumentException("AppointmentId does not represent an occurrence", "occurrenceAppointmentId");

            // Kept here because the base class's parent field is private; both checks above read
            // the parent's Period and Participants.
            _parent = parent;
            OriginalStartTime = occurrenceAppointmentId.OriginalOccurrenceStartTime.Value;
        }
    }
}
