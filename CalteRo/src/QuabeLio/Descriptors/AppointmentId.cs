using System;
using CalteRo;
using Newtonsoft.Json;

namespace QuabeLio.Descriptors
{
    /// <summary>
    /// The mutable form of <see cref="ImmutableAppointmentId"/>: an application Guid for an
    /// appointment not yet in Exchange, or its global and entry ids, plus the original start of an
    /// occurrence.
    /// </summary>
    public class AppointmentId
    {
        public Guid ApplicationGuid { get; set; }
        public string EntryId { get; set; }
        public string GlobalAppointmentId { get; set; }
        public DateTimeWithZone? OriginalOccurrenceStartTime { get; set; }

        /// <summary>
        /// The global id when there is one, else the entry id, else the application Guid.
        /// </summary>
        [JsonIgnore]
        public string EffectiveId
        {
            get
            {
                if (!string.IsNullOrEmpty(GlobalAppointmentId)) return GlobalAppointmentId;
                return !string.IsNullOrEmpty(EntryId) ? EntryId : ApplicationGuid.ToString();
            }
        }

        public override string ToString()
        {
            return EffectiveId + (OriginalOccurrenceStartTime.HasValue
                ? string.Format("({0})", OriginalOccurrenceStartTime)
                : "");
        }
    }
}
