using System.Collections;
using System.Collections.Generic;
using Microsoft.Exchange.WebServices.Data;

namespace ExchangeWebServicesAbstractions
{
    /// <summary>
    /// Represents the responses to a request that concerns several objects, one response per object in request order.
    /// </summary>
    /// <typeparam name="TResponse">The type of the responses.</typeparam>
    public abstract class ServiceResponseCollectionBase<TResponse> : IEnumerable<TResponse> where TResponse : ServiceResponseBase
    {
        /// <summary>
        /// Gets the number of responses.
        /// </summary>
        public abstract int Count { get; }

        /// <summary>
        /// Gets the response at the specified index.
        /// </summary>
        public abstract TResponse this[int index] { get; }

        /// <summary>
        /// Gets the overall result: the worst result of the responses.
        /// </summary>
        public abstract ServiceResult OverallResult { get; }

        public abstract IEnumerator<TResponse> GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
