/*
 * Represents a meeting participant's response as a struct that wraps an index into a fixed name
 * table, so the number, its name and the default value (zero, which is Unknown) stay tied
 * together. EWS MeetingResponseType values convert to it implicitly through a switch. Parse turns
 * a name back into a value. A private Json.NET converter writes the name from ToString and reads
 * it back through Parse. Equality and hashing compare only the wrapped number.
 */
using System;
using Microsoft.Exchange.WebServices.Data;
using Newtonsoft.Json;

namespace QuabeLio.Descriptors
{
    /// <summary>
    /// A participant's answer to a meeting, with Outlook's response status numbers. A struct rather
    /// than an enum so that EWS response types convert to it implicitly; the default is Unknown.
    /// JSON carries the name.
    /// </summary>
    [JsonConverter(typeof(ParticipantResponseTypeJsonConverter))]
    public struct ParticipantResponseType : IEquatable<ParticipantResponseType>
    {
        /// <summary>
        /// The order is the contract: each static field's number is its index here, ToString reads
        /// Names[_value] and Parse returns the index it finds, so reordering or inserting a name
        /// changes what every value means.
        /// </summary>
        private static readonly string[] Names = { "Unknown", "Organizer", "Tentative", "Accepted", "Declined", "NotResponded" };

        public static readonly ParticipantResponseType Unknown = new ParticipantResponseType(0);
        public static readonly ParticipantResponseType Organizer = new ParticipantResponseType(1);
        public static readonly ParticipantResponseType Tentative = new ParticipantResponseType(2);
        public static readonly ParticipantResponseType Accepted = new ParticipantResponseType(3);
        public static readonly ParticipantResponseType Declined = new ParticipantResponseType(4);
        public static readonly ParticipantResponseType NotResponded = new ParticipantResponseType(5);

        private readonly int _value;

        /// <summary>
        /// The constructor is private so that only the six named values can be built (besides
        /// default, which is Unknown), which keeps _value a valid index into Names.
        /// </summary>
        private ParticipantResponseType(int value)
        {
            _value = value;
        }

        public static ParticipantResponseType Parse(string name)
        {
            var index = Array.FindIndex(Names, x => string.Equals(x, name, StringComparison.OrdinalIgnoreCase));
            // Matching ignores case, so "accepted" gives Accepted (index 3); any name not in the
            // table, null included, throws instead of falling back to Unknown.
            if (index < 0) throw new FormatException("Unknown participant response type '" + name + "'");
            return new ParticipantResponseType(index);
        }

        /// <summary>
        /// Also serves plain EWS response types; a missing one is Unknown.
        /// </summary>
        public static implicit operator ParticipantResponseType(MeetingResponseType? responseType)
        {
            // A null argument, and any EWS value without a case here such as its own Unknown,
            // falls to the default branch.
            switch (responseType)
            {
                case MeetingResponseType.Organizer:
                    return Organizer;
                case MeetingResponseType.Tentative:
                    return Tentative;
                case MeetingResponseType.Accept:
                    return Accepted;
                case MeetingResponseType.Decline:
                    return Declined;
                case MeetingResponseType.NoResponseReceived:
                    return NotResponded;
                default:
                    return Unknown;
            }
        }

        public bool Equals(ParticipantResponseType other)
        {
            return _value == other._value;
        }

        public override bool Equals(object obj)
        {
            return obj is ParticipantResponseType && Equals((ParticipantResponseType)obj);
        }

        public override int GetHashCode()
        {
            // The number itself serves as the hash, which stays consistent with Equals because
            // Equals compares only that number.
            return _value;
        }

        public static bool operator ==(ParticipantResponseType left, ParticipantResponseType right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(ParticipantResponseType left, ParticipantResponseType right)
        {
            return !left.Equals(right);
        }

        public override string ToString()
        {
            return Names[_value];
        }

        private class ParticipantResponseTypeJsonConverter : JsonConverter
        {
            public override bool CanConvert(Type objectType)
            {
                return objectType == typeof(ParticipantResponseType);
            }

            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
            {
                writer.WriteValue(value.ToString());
            }

            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
            {
                // A JSON null reads as Unknown; a string goes through Parse, so it must be one of
                // the names that WriteJson produces.
                return reader.TokenType == JsonToken.Null ? Unknown : Parse((string)reader.Value);
            }
        }
    }
}
