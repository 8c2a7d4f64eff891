using Microsoft.Exchange.WebServices.Data;

namespace ExchangeWebServicesAbstractions
{
    public static class ServiceErrorExtensions
    {
        /// <summary>
        /// Creates the exception the managed API throws for a response with this error, for
        /// errors learnt outside a response (e.g. from a raw SOAP fault). The message is the
        /// error's name.
        /// </summary>
        /// <param name="error">The error.</param>
        public static ServiceResponseException WrapAsServiceResponseException(this ServiceError error)
        {
            var response = TypeFactory.CreateInstance<ServiceResponse>(error, error.ToString());
            return TypeFactory.CreateInstance<ServiceResponseException>(response);
        }
    }
}
