/*
 * Immutable appointment identifier built from a string id plus an optional original occurrence
 * start, with value equality, ordering, and conversions to the mutable AppointmentId and to
 * ExchangeAppointmentId. A string that parses as a Guid is kept as an application Guid only; any
 * other string is stored as both global id and entry id, which marks the id as persisted in
 * Exchange. PersistenceId, equality, hashing and ordering all branch on which of these fields is
 * set, and the occurrence start separates a series from each of its occurrences.
 */
using System;
using Microsoft.Exchange.WebServices.Data;
using CalteRo;

namespace QuabeLio.Descriptors
{
    public class ImmutableAppointmentId : IEquatable<ImmutableAppointmentId>, IComparable<ImmutableAppointmentId>
    {
        /// <summary>
        /// Used by the copy helpers, which set the properties directly and skip the constructor's
        /// Guid check.
        /// </summary>
        private ImmutableAppointmentId()
        {
        }

        public ImmutableAppointmentId(
            string globalAppointmentId,
            DateTimeWithZone? originalOccurrenceStartTime = null)
        {
            if (globalAppointmentId == null)
            {
                throw new ArgumentNullException("globalAppointmentId");
            }

            Guid parsedApplicationGuid;
            // Example: a Guid string sets only ApplicationGuid and leaves EntryId null, so
            // IsPersistedInExchange is false; any other string sets both GlobalAppointmentId and
            // EntryId.
            if (Guid.TryParse(globalAppointmentId, out parsedApplicationGuid))
            {
                ApplicationGuid = parsedApplicationGuid;
            }
            else
            {
                GlobalAppointmentId = globalAppointmentId;
                EntryId = globalAppointmentId;
            }

            OriginalOccurrenceStartTime = originalOccurrenceStartTime;
        }

        public Guid ApplicationGuid { get; private set; }
        public string EntryId { get; private set; }
        public string GlobalAppointmentId { get; private set; }

        public DateTimeWithZone? OriginalOccurrenceStartTime { get; private set; }
        public DateTime? OriginalOccurrenceStartTimeUtc
        {
            get { return OriginalOccurrenceStartTime.HasValue ? OriginalOccurrenceStartTime.Value.UtcTime : (DateTime?) null; }
        }
        public string PersistenceId
        {
            get
            {
                // An id not yet persisted falls back to the Guid's string form; a persisted one
                // prefers the global id and uses the entry id only when the global id is empty.
                if (!IsPersistedInExchange)
                {
                    return ApplicationGuid.ToString();
                }

                return !String.IsNullOrEmpty(GlobalAppointmentId) ? GlobalAppointmentId : EntryId;
            }
        }

        public bool IsGlobalObjectId
        {
            get
            {
                if (string.IsNullOrEmpty(GlobalAppointmentId))
                {
                    return false;
                }

                // A non-empty global id must also pass ExchangeAppointmentId's clean global object
                // id validation.
                return ExchangeAppointmentId.IsValidCleanGlobalObjectId(GlobalAppointmentId);
            }
        }

        public bool IsPersistedInExchange
        {
            get
            {
                return !string.IsNullOrEmpty(EntryId);
            }
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as ImmutableAppointmentId);
        }

        public bool Equals(ImmutableAppointmentId other)
        {
            if (other == null)
            {
                return false;
            }
            
            // The global id decides equality when either side has one; otherwise the entry id and
            // the Guid do. A series and one of its occurrences are never equal, because exactly
            // one of them has a start time.
            var idsMatch = !string.IsNullOrEmpty(GlobalAppointmentId) || !string.IsNullOrEmpty(other.GlobalAppointmentId)
                ? GlobalAppointmentId == other.GlobalAppointmentId
                : EntryId == other.EntryId && ApplicationGuid == other.ApplicationGuid;

            if (idsMatch)
            {
                var thisStartTime = OriginalOccurrenceStartTime;
                var otherStartTime = other.OriginalOccurrenceStartTime;

                if (thisStartTime.HasValue != otherStartTime.HasValue)
                {
                    return false;
                }

                // Two ids without a start match; two ids with a start match only when the starts
                // are equal.
                return !thisStartTime.HasValue || (thisStartTime.GetValueOrDefault() == otherStartTime.GetValueOrDefault());
            }

            return false;
        }

        public override int GetHashCode()
        {
            // Hashes the global id when present, else the Guid, and folds in the start by XOR. Ids
            // that are equal under Equals share these fields, so their hashes agree.
            var idHashCode = !string.IsNullOrEmpty(GlobalAppointmentId)
                ? GlobalAppointmentId.GetHashCode()
                : ApplicationGuid.GetHashCode();

            return OriginalOccurrenceStartTime != null
                ? idHashCode ^ OriginalOccurrenceStartTime.GetHashCode()
                : idHashCode;
        }

        public static bool operator ==(ImmutableAppointmentId id1, ImmutableAppointmentId id2)
        {
            if ((object)id1 == null)
            {
                return (object)id2 == null;
            }

            return id1.Equals(id2);
        }

        public static bool operator !=(ImmutableAppointmentId id1, ImmutableAppointmentId id2)
        {
            return !(id1 == id2);
        }

        public override string ToString()
        {
            // Example: a series prints just its PersistenceId, and an occurrence appends its start
            // in parentheses.
            return PersistenceId + (OriginalOccurrenceStartTime.HasValue
                ? string.Format("({0})", OriginalOccurrenceStartTime)
                : "");
        }

        int IComparable<ImmutableAppointmentId>.CompareTo(ImmutableAppointmentId other)
        {
            if (other == null)
            {
                return 1;
            }

            if (Equals(other))
            {
                return 0;
            }

            // Ids with the same PersistenceId sort the series (no start) before its occurrences,
            // and occurrences by start; otherwise PersistenceId decides, by culture-sensitive
            // string comparison.
            if (PersistenceId == other.PersistenceId)
            {
                if (!OriginalOccurrenceStartTime.HasValue)
                {
                    return other.OriginalOccurrenceStartTime.HasValue
                        ? -1
                        : 0;
                }

                return other.OriginalOccurrenceStartTime.HasValue
                    ? OriginalOccurrenceStartTime.Value.CompareTo(other.OriginalOccurrenceStartTime.Value)
                    : 1;
            }

            return PersistenceId.CompareTo(other.PersistenceId);
        }

        /// <summary>
        /// Returns a copy that keeps every id field and replaces only the start; this instance is
        /// unchanged.
        /// </summary>
        public ImmutableAppointmentId WithOriginalOccurrenceStartTime(DateTimeWithZone originalOccurrenceStartTime)
        {
            return new ImmutableAppointmentId
            {
                ApplicationGuid = ApplicationGuid,
                EntryId = EntryId,
                GlobalAppointmentId = GlobalAppointmentId,
                OriginalOccurrenceStartTime = originalOccurrenceStartTime
            };
        }

        /// <summary>
        /// Copies the four fields as they are, without the constructor's null check or Guid
        /// parsing.
        /// </summary>
        public static explicit operator ImmutableAppointmentId(AppointmentId appointmentId)
        {
            return new ImmutableAppointmentId
            {
                ApplicationGuid = appointmentId.ApplicationGuid,
                EntryId = appointmentId.EntryId,
                GlobalAppointmentId = appointmentId.GlobalAppointmentId,
                OriginalOccurrenceStartTime = appointmentId.OriginalOccurrenceStartTime
            };
        }

        /// <summary>
        /// Copies the same four fields into a new mutable AppointmentId, so later changes to that
        /// object leave this instance as it was.
        /// </summary>
        public static implicit operator AppointmentId(ImmutableAppointmentId appointmentId)
        {
            return new AppointmentId
            {
                ApplicationGuid = appointmentId.ApplicationGuid,
                EntryId = appointmentId.EntryId,
                GlobalAppointmentId = appointmentId.GlobalAppointmentId,
                OriginalOccurrenceStartTime = appointmentId.OriginalOccurrenceStartTime
            };
        }

        /// <summary>
        /// Yields null when the id is not a valid clean global object id, and throws
        /// ArgumentNullException when converting a null reference.
        /// </summary>
        public static implicit operator ExchangeAppointmentId(ImmutableAppointmentId appointmentId)
        {
            ExchangeAppointmentId id;
            TryConvertToExchangeAppointmentId(appointmentId, out id);
            return id;
        }

        public static bool TryConvertToExchangeAppointmentId(ImmutableAppointmentId appointmentId, out ExchangeAppointmentId exchangeAppointmentId)
        {
            if (appointmentId == null)
            {
                throw new ArgumentNullException("appointmentId");
            }

            exchangeAppointmentId = null;
            if (!appointmentId.IsGlobalObjectId)
            {
                return false;
            }
            
            // The start is passed in UTC, and a series passes null.
            exchangeAppointmentId = ExchangeAppointmentId.CreateFromCleanGlobalObjectId(
                appointmentId.GlobalAppointmentId,
                appointmentId.OriginalOccurrenceStartTimeUtc);
            return true;
        }
    }
}
