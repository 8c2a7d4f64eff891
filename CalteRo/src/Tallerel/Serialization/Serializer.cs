/*
 * Turns objects into JSON text and back through Newtonsoft.Json; the one-argument overload writes
 * compact output, and reading uses the same settings as writing.
 */
using Newtonsoft.Json;

namespace Tallerel.Serialization
{
    /// <summary>
    /// JSON (de)serialization over Newtonsoft.Json with one shared set of settings.
    /// </summary>
    public static class Serializer
    {
        /// <summary>
        /// RoundtripKind keeps a DateTime's Utc, Local or Unspecified kind across a round trip;
        /// Replace builds new collections on deserialization instead of adding to ones a
        /// constructor already filled.
        /// </summary>
        private static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
        {
            DateTimeZoneHandling = DateTimeZoneHandling.RoundtripKind,
            ObjectCreationHandling = ObjectCreationHandling.Replace
        };

        public static string JsonSerialize(object value)
        {
            return JsonSerialize(value, JsonSerializationFormatting.None);
        }

        public static string JsonSerialize(object value, JsonSerializationFormatting formatting)
        {
            return JsonConvert.SerializeObject(
                value,
                formatting == JsonSerializationFormatting.Indented ? Formatting.Indented : Formatting.None,
                Settings);
        }

        public static T JsonDeserialize<T>(string json)
        {
            return JsonConvert.DeserializeObject<T>(json, Settings);
        }
    }
}
