/*
 * Adapts a native NameResolutionCollection to the abstract base by forwarding Count, the indexer
 * and enumeration without copying, so each call sees the native collection as it is then.
 */
using System;
using System.Collections.Generic;
using Microsoft.Exchange.WebServices.Data;

namespace ExchangeWebServicesAbstractions
{
    /// <summary>
    /// Delegates every member to the wrapped NameResolutionCollection.
    /// </summary>
    public class NameResolutionCollectionWrapper : NameResolutionCollectionBase
    {
        private readonly NameResolutionCollection _resolutions;

        public NameResolutionCollectionWrapper(NameResolutionCollection resolutions)
        {
            if (resolutions == null) throw new ArgumentNullException(nameof(resolutions));

            _resolutions = resolutions;
        }

        public override int Count => _resolutions.Count;

        /// <summary>
        /// An index outside 0 to Count minus 1 fails as it does on the native collection.
        /// </summary>
        public override NameResolution this[int index] => _resolutions[index];

        public override IEnumerator<NameResolution> GetEnumerator()
        {
            return _resolutions.GetEnumerator();
        }
    }
}
