using System;
using Microsoft.Exchange.WebServices.Data;

namespace ExchangeWebServicesAbstractions
{
    /// <summary>
    /// The version of an Exchange server together with the EWS schema version to request from it.
    /// </summary>
    public class ExchangeServerVersion
    {
        public ExchangeServerVersion(Version serverVersion, ExchangeVersion apiVersion)
        {
            if (serverVersion == null) throw new ArgumentNullException(nameof(serverVersion));

            ServerVersion = serverVersion;
            ApiVersion = apiVersion;
        }

        /// <summary>
        /// Gets the build of the server: major, minor, major build and minor build number.
        /// </summary>
        public Version ServerVersion { get; }

        /// <summary>
        /// Gets the EWS schema version the server supports.
        /// </summary>
        public ExchangeVersion ApiVersion { get; }

        public override string ToString()
        {
            return ServerVersion + " (" + ApiVersion + ")";
        }
    }
}
