/*
 * Maps the version numbers in an ExchangeServerInfo to the ExchangeVersion API level and returns
 * both together. Known major and minor numbers are matched in a nested switch. Below major 8, the
 * reported version string is parsed as an enum name instead. Anything unmatched falls back to
 * ExchangeVersionHelper.Latest, and each call logs the resulting pair.
 */
using Microsoft.Exchange.WebServices.Data;
using Tallerel;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

namespace ExchangeWebServicesAbstractions.Helpers
{
    public static class ExchangeServerInfoExtensions
    {
        /// <summary>
        /// Gets ExchangeServerVersion instance based on Exchange services
        /// version.
        /// </summary>
        /// <param name="serverInfo">
        /// Exchange services version information
        /// </param>
        /// <returns>
        /// Exchange server version
        /// </returns>
        [SuppressMessage(
            "Microsoft.Maintainability",
            "CA1502:AvoidExcessiveComplexity",
            Justification = "It is fine to have high cyclomatic complexity here. It is just a long switch statement, but easy to read and understand.")]
        public static ExchangeServerVersion GetExchangeServerVersion(
            this ExchangeServerInfo serverInfo)
        {
            // This starting value stays for every major version the switch does not match, such as
            // 10 or 16, and for major 15 with minor 2 or higher.
            ExchangeVersion version = ExchangeVersionHelper.Latest;

            switch (serverInfo.MajorVersion)
            {
                case 8:
                    version = ExchangeVersion.Exchange2007_SP1;
                    break;
                case 14:
                    // Minor 0 gives Exchange2010 and minor 1 gives SP1; any other minor, such as 2
                    // or 3, gives SP2.
                    if (serverInfo.MinorVersion == 0)
                    {
                        version = ExchangeVersion.Exchange2010;
                    }
                    else if (serverInfo.MinorVersion == 1)
                    {
                        version = ExchangeVersion.Exchange2010_SP1;
                    }
                    else
                    {
                        version = ExchangeVersion.Exchange2010_SP2;
                    }
                    break;
                case 15:
                    switch (serverInfo.MinorVersion)
                    {
                        case 0:
                            if (serverInfo.MajorBuildNumber < 847 ||
                                (serverInfo.MajorBuildNumber == 847 &&
                                serverInfo.MinorBuildNumber < 30))
                            {
                                version = ExchangeVersion.Exchange2013;
                            }
                            else
                            {
                                version = ExchangeVersion.Exchange2013_SP1;
                            }
                            break;
                        case 1:
                            version = ExchangeVersion.Exchange2016;
                            break;
                    }
                    break;
                default:
                    break;
            }

            // This runs after the switch, which matches nothing for these versions, so a
            // successfully parsed string overrides Latest.
            if (serverInfo.MajorVersion < 8)
            {
                string apiVersion = serverInfo.VersionString;

                Log.Info(
                    EwsLogEvents.ExchangeServerVersionNotFound,
                    "ExchangeServerInfo.Trying to obtain API version from VersionString.",
                    new { ApiVersion = apiVersion }
                );

                // On failure TryParse leaves version at the enum default, so it must be reset to
                // Latest here; numeric strings that TryParse accepts are also taken.
                if (!Enum.TryParse(apiVersion, out version))
                {
                    // Set latest Exchange Server version
                    version = ExchangeVersionHelper.Latest;

                    Log.Info(
                       EwsLogEvents.ExchangeServerVersionUnsupported,
                       "Unsupported version string.",
                       new { Version = version }
                    );
                }
            }

            // The Version constructor throws ArgumentOutOfRangeException if any of the four parts
            // is negative.
            Version serverVersion = new Version(
                    serverInfo.MajorVersion,
                    serverInfo.MinorVersion,
                    serverInfo.MajorBuildNumber,
                    serverInfo.MinorBuildNumber);

            Log.Info(
                EwsLogEvents.LoggingExchangeVersion,
                "Logging Exchange server and API version.",
                new { ServerVersion = serverVersion.ToString(), ApiVersion = version.ToString() }
            );

            return new ExchangeServerVersion(serverVersion, version);
        }
    }
}
