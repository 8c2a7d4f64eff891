/*
 * Holds one appointment location's display name, annotation, URI and postal address fields, and
 * parses a JSON array of such locations from text.
 */
using System;
using Newtonsoft.Json;
using Tallerel.Serialization;

namespace CalteRo
{
    public class AdvancedAppointmentLocation
    {
        public string DisplayName { get; set; }
        public string LocationAnnotation { get; set; }
        /// <summary>
        /// Json.NET leaves this property out of serialized output while it is null.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public int? LocationSource { get; set; }
        public string LocationUri { get; set; }
        public string LocationStreet { get; set; }
        public string LocationCity { get; set; }
        public string LocationState { get; set; }
        public string LocationCountry { get; set; }
        public string LocationPostalCode { get; set; }
        public string LocationFullAddress { get; set; }

        /// <summary>
        /// Every string field starts empty rather than null, while LocationSource stays null until
        /// it is set.
        /// </summary>
        public AdvancedAppointmentLocation()
        {
            DisplayName = string.Empty;
            LocationAnnotation = string.Empty;
            LocationUri = string.Empty;
            LocationStreet = string.Empty;
            LocationCity = string.Empty;
            LocationState = string.Empty;
            LocationCountry = string.Empty;
            LocationPostalCode = string.Empty;
            LocationFullAddress = string.Empty;
        }

        public static AdvancedAppointmentLocation[] ParseJson(string value)
        {
            // Null input fails before deserializing. Any deserialization failure is rethrown as a
            // FormatException that quotes the input and keeps the original as its inner exception.
            if (value == null) throw new ArgumentNullException("value");
            try
            {
                return Serializer.JsonDeserialize<AdvancedAppointmentLocation[]>(value);
            }
            catch (Exception ex)
            {
                throw new FormatException(value + " is not recognized as the correct format", ex);
            }
        }
    }
}
