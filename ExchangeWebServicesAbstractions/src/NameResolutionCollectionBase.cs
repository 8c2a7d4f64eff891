using System.Collections;
using System.Collections.Generic;
using Microsoft.Exchange.WebServices.Data;

namespace ExchangeWebServicesAbstractions
{
    /// <summary>
    /// Represents the results of resolving a name; enumerating it yields the resolutions.
    /// </summary>
    public abstract class NameResolutionCollectionBase : IEnumerable<NameResolution>
    {
        /// <summary>
        /// Gets the number of resolutions.
        /// </summary>
        public abstract int Count { get; }

        /// <summary>
        /// Gets the resolution at the specified index.
        /// </summary>
        public abstract NameResolution this[int index] { get; }

        public abstract IEnumerator<NameResolution> GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
