using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Exchange.WebServices.Data;

namespace ExchangeWebServicesAbstractions
{
    /// <summary>
    /// The EWS schema versions the managed API knows.
    /// </summary>
    public static class ExchangeVersionHelper
    {
        /// <summary>
        /// Gets every known version, newest first, the order in which to fall back from one to the next.
        /// </summary>
        public static IEnumerable<ExchangeVersion> AvailableVersions
        {
            get { return Enum.GetValues(typeof(ExchangeVersion)).Cast<ExchangeVersion>().OrderByDescending(x => x); }
        }

        /// <summary>
        /// Gets the newest known version.
        /// </summary>
        public static ExchangeVersion Latest
        {
            get { return AvailableVersions.First(); }
        }
    }
}
