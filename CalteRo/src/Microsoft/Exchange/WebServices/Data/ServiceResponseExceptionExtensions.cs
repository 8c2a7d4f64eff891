/*
 * Builds a detailed message for an EWS ServiceResponseException. With no response it is the
 * message alone; otherwise the message is followed by the response serialized to JSON, with enum
 * values written as names. The serializer settings are built once, in the static constructor.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Microsoft.Exchange.WebServices.Data
{
    public static class ServiceResponseExceptionExtensions
    {
        private static readonly JsonSerializerSettings ExceptionMessageSerializerSettings;

        public static string ToDetailedErrorMessage(this ServiceResponseException exception)
        {
            if (exception.Response == null) {
                return exception.Message;
            }
            return exception.Message + ": " + SerializeResponseDetails(exception.Response);
        }

        static ServiceResponseExceptionExtensions()
        {
            ExceptionMessageSerializerSettings = new JsonSerializerSettings();
            ExceptionMessageSerializerSettings.Converters.Add(new StringEnumConverter());
        }

        private static string SerializeResponseDetails(ServiceResponse responseDetails) {
            // A response that cannot be serialized yields an empty string, so the message then
            // ends with ": ".
            try {
                return JsonConvert.SerializeObject(responseDetails, ExceptionMessageSerializerSettings);
            } catch {
                return string.Empty;
            }
        }
    }
}
