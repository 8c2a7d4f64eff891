using System.Collections.Generic;
using System.Collections.ObjectModel;
using Microsoft.Exchange.WebServices.Data;

namespace ExchangeWebServicesAbstractions
{
    /// <summary>
    /// Represents the response of the server to one part of a request.
    /// </summary>
    public abstract class ServiceResponseBase
    {
        /// <summary>
        /// Gets the result of the call: success, warning or error.
        /// </summary>
        public virtual ServiceResult Result { get; }

        /// <summary>
        /// Gets the error code of the call, NoError on success.
        /// </summary>
        public virtual ServiceError ErrorCode { get; }

        /// <summary>
        /// Gets the error message of the call.
        /// </summary>
        public virtual string ErrorMessage { get; }

        /// <summary>
        /// Gets the error details of the call.
        /// </summary>
        public virtual IDictionary<string, string> ErrorDetails { get; }

        /// <summary>
        /// Gets the properties the error refers to.
        /// </summary>
        public virtual Collection<PropertyDefinitionBase> ErrorProperties { get; }
    }
}
