// Stand-in for the EWS Managed API: the exceptions it raises.
using System;
using Microsoft.Exchange.WebServices.Autodiscover;

namespace Microsoft.Exchange.WebServices.Data
{
    [Serializable]
    public class ServiceLocalException : Exception
    {
        public ServiceLocalException() { }
        public ServiceLocalException(string message) : base(message) { }
        public ServiceLocalException(string message, Exception innerException) : base(message, innerException) { }
    }

    [Serializable]
    public class ServiceRemoteException : Exception
    {
        public ServiceRemoteException() { }
        public ServiceRemoteException(string message) : base(message) { }
        public ServiceRemoteException(string message, Exception innerException) : base(message, innerException) { }
    }

    // A request that could not be completed: transport failures carry the WebException inside.
    [Serializable]
    public class ServiceRequestException : ServiceRemoteException
    {
        public ServiceRequestException() { }
        public ServiceRequestException(string message) : base(message) { }
        public ServiceRequestException(string message, Exception innerException) : base(message, innerException) { }
    }

    [Serializable]
    public class ServiceResponseException : ServiceRemoteException
    {
        // Non-public, like ServiceResponse's own constructor: callers build one through reflection.
        internal ServiceResponseException(ServiceResponse response) : base(response.ErrorMessage)
        {
            Response = response;
        }

        public ServiceResponse Response { get; }
        public ServiceError ErrorCode => Response.ErrorCode;

        public override string Message => string.IsNullOrEmpty(Response.ErrorMessage) ? Response.ErrorCode.ToString() : Response.ErrorMessage;
    }

    [Serializable]
    public class ServiceXmlDeserializationException : ServiceLocalException
    {
        public ServiceXmlDeserializationException() { }
        public ServiceXmlDeserializationException(string message) : base(message) { }
        public ServiceXmlDeserializationException(string message, Exception innerException) : base(message, innerException) { }
    }

    [Serializable]
    public class ServiceVersionException : ServiceLocalException
    {
        public ServiceVersionException() { }
        public ServiceVersionException(string message) : base(message) { }
        public ServiceVersionException(string message, Exception innerException) : base(message, innerException) { }
    }

    [Serializable]
    public class ServiceValidationException : ServiceLocalException
    {
        public ServiceValidationException() { }
        public ServiceValidationException(string message) : base(message) { }
        public ServiceValidationException(string message, Exception innerException) : base(message, innerException) { }
    }

    [Serializable]
    public sealed class ServiceObjectPropertyException : ServiceLocalException
    {
        public ServiceObjectPropertyException(string message, PropertyDefinitionBase propertyDefinition) : base(message)
        {
            PropertyDefinition = propertyDefinition;
        }

        public PropertyDefinitionBase PropertyDefinition { get; }
    }
}

namespace Microsoft.Exchange.WebServices.Autodiscover
{
    using Microsoft.Exchange.WebServices.Data;

    [Serializable]
    public class AutodiscoverLocalException : ServiceLocalException
    {
        public AutodiscoverLocalException() { }
        public AutodiscoverLocalException(string message) : base(message) { }
        public AutodiscoverLocalException(string message, Exception innerException) : base(message, innerException) { }
    }

    [Serializable]
    public class AutodiscoverResponseException : ServiceRemoteException
    {
        // Non-public: callers build one through reflection.
        internal AutodiscoverResponseException(AutodiscoverErrorCode errorCode, string message) : base(message)
        {
            ErrorCode = errorCode;
        }

        public AutodiscoverErrorCode ErrorCode { get; }
    }
}
