using System;

namespace Tallerel
{
    /// <summary>
    /// Identifies a log event. Each event class (EwsLogEvents, UncategorizedLogEvents, ...) is an enum
    /// whose members convert to this type, so an event can be passed to Log bare or cast.
    /// </summary>
    public struct LogEventType : IEquatable<LogEventType>
    {
        public LogEventType(string category, string name, int id)
        {
            Category = category;
            Name = name;
            Id = id;
        }

        /// <summary>Name of the event class, e.g. "UncategorizedLogEvents".</summary>
        public string Category { get; }

        public string Name { get; }

        public int Id { get; }

        public static implicit operator LogEventType(Enum logEvent)
        {
            return new LogEventType(logEvent.GetType().Name, logEvent.ToString(), Convert.ToInt32(logEvent));
        }

        public bool Equals(LogEventType other)
        {
            return Id == other.Id && Category == other.Category;
        }

        public override bool Equals(object obj)
        {
            return obj is LogEventType other && Equals(other);
        }

        public override int GetHashCode()
        {
            return ((Category ?? string.Empty).GetHashCode() * 397) ^ Id;
        }

        public override string ToString()
        {
            return Category + "." + Name + " (" + Id + ")";
        }
    }
}
