/*
 * Pairs a meeting id with an optional occurrence start and compares them by value, so two
 * instances that name the same meeting and occurrence are equal and hash alike.
 */
using System;

namespace CalteRo
{
    /// <summary>
    /// The clean global object id of a meeting, plus the original start (UTC) when it names one
    /// occurrence. Compared by value.
    /// </summary>
    public class CleanGlobalObjectId : IEquatable<CleanGlobalObjectId>
    {
        public CleanGlobalObjectId()
        {
        }

        public CleanGlobalObjectId(string id)
        {
            Id = id;
        }

        public string Id { get; set; }
        public DateTime? OriginalOccurrenceStartTime { get; set; }

        public bool Equals(CleanGlobalObjectId other)
        {
            // Both parts must match: the ids by ordinal string equality, and the starts by ticks
            // only, ignoring Kind. A null start equals only another null start.
            return other != null
                && Id == other.Id
                && OriginalOccurrenceStartTime == other.OriginalOccurrenceStartTime;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as CleanGlobalObjectId);
        }

        public override int GetHashCode()
        {
            // A null id and a null start each hash to 0, which keeps the hash consistent with
            // Equals.
            return (Id?.GetHashCode() ?? 0) ^ OriginalOccurrenceStartTime.GetHashCode();
        }

        public override string ToString()
        {
            return Id + (OriginalOccurrenceStartTime.HasValue
                ? "(" + OriginalOccurrenceStartTime.Value.ToString("yyyy-MM-dd HH:mm:ss") + ")"
                : "");
        }
    }
}
