/*
 * Exposes service settings as static members drawn from two sources: the serviceConfiguration
 * section, looked up through ConfigurationManager on each access, and a list of EWS service
 * accounts loaded from the database through a Refresh holder with a five-minute span. Callers take
 * accounts one at a time from GetEwsConfiguration, which rotates through that list.
 */
using System;
using System.Configuration;
using System.Text;
using System.Text.RegularExpressions;
using SyreTor;
using SyreTor.Caching;
using Tallerel;
using CalteRo;

namespace ExchangeBookingSyncService.Configuration
{
    public static class Config
    {
        static readonly ConnectionStringProvider ConnectionStringProvider = new ConnectionStringProvider();

        /// <summary>
        /// Holds the EWS account list and is also the lock object that guards the rotation index.
        /// </summary>
        static readonly Refresh<System.Collections.Generic.IReadOnlyList<EwsConfiguration>> _ewsConfiguration =
            new Refresh<System.Collections.Generic.IReadOnlyList<EwsConfiguration>>(
                () => LoadEwsConfigurationFromDatabase(),
                TimeSpan.FromMinutes(5));

        /// <summary>
        /// Holds the last list stored by a load that did not throw. It is returned when a later
        /// load fails, and is null until a load first succeeds.
        /// </summary>
        static System.Collections.Generic.IReadOnlyList<EwsConfiguration> _recoveryConfiguration = null;
        /// <summary>
        /// Shared rotation position; because it starts at 0, the first call returns index 1, or
        /// index 0 for a one-entry list.
        /// </summary>
        static int _currentEwsServiceAccountIndex = 0;
        public static readonly bool SuppressServerCertificateValidationErrors = false;

        static Config()
        {
            RefreshEwsConfiguration();
        }

        public static Version Version => System.Reflection.Assembly.GetExecutingAssembly().GetAssemblyVersion();

        /// <summary>
        /// Return connection string.
        /// </summary>
        public static string DbConnectionString => ConnectionStringProvider.ConnectionString;

        public static int ApiPort
        {
            get
            {
                var port = GetCurrentConfiguration().ApiConfiguration.Port;
                // Negative ports are reported as 0.
                return port <= 0 ? 0 : port;
            }
        }

        public static bool IsEwsLoggingEnabled => ReadEwsConfiguration().LoggingEnabled;

        internal static void RefreshEwsConfiguration()
        {
            _ewsConfiguration.RefreshValue();
        }

        public static string GetCurrentConfigurationSettings()
        {
            var sb = new StringBuilder(GetCurrentConfiguration().ToString());

            // mask out password in connection string before writing to log
            var re = new Regex("(?<key>pwd|password)=.*", RegexOptions.IgnoreCase);
            // Because .* runs to the end of the string, everything after the key is starred, later
            // keys included: 'Server=x;Password=abc;Db=y' becomes 'Server=x;Password=' plus eight
            // stars. A null connection string yields an empty result.
            var cleanedConnectionString = re.Replace(DbConnectionString ?? string.Empty, match =>
            {
                var prefix = match.Groups["key"].Value + "=";
                return prefix + new string('*', match.Length - prefix.Length);
            });
            sb.Append("\tConnection string: ").AppendLine(cleanedConnectionString);
            return sb.ToString();
        }

        public static SynchronizationConfigurationElement ReadSynchronizationConfiguration()
        {
            return GetCurrentConfiguration().SyncConfiguration;
        }

        public static EwsConfiguration GetEwsConfiguration()
        {
            var configurations = _ewsConfiguration.Value;

            // With no accounts, a refresh is requested and null is returned, so callers must
            // handle null.
            if (configurations == null || configurations.Count == 0)
            {
                _ewsConfiguration.RefreshValue();
                return null;
            }

            int index;
            // Reading and advancing under one lock gives concurrent callers successive accounts;
            // with three accounts, calls return indexes 1, 2, 0, 1.
            lock (_ewsConfiguration)
            {
                index = (_currentEwsServiceAccountIndex + 1) % configurations.Count;
                _currentEwsServiceAccountIndex = index;
            }

            return configurations[index];
        }

        static System.Collections.Generic.IReadOnlyList<EwsConfiguration> LoadEwsConfigurationFromDatabase()
        {
            try
            {
                using (var db = DatabaseContext.Create())
                {
                    _recoveryConfiguration = db.LoadEwsConfiguration();
                }
            }
            catch (Exception exception)
            {
                Log.Error(UncategorizedLogEvents.Uncategorized_755, "An error occurred while attempting to load EWS configuration from db.", exception);
            }

            return _recoveryConfiguration;
        }

        static ServiceConfigurationSection GetCurrentConfiguration()
        {
            return ConfigurationManager.GetSection("serviceConfiguration") as ServiceConfigurationSection;
        }

        static EwsConfigurationElement ReadEwsConfiguration()
        {
            return GetCurrentConfiguration().EwsConfiguration;
        }
    }
}
