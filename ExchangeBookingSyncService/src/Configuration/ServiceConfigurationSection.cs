/*
 * Binds the serviceConfiguration section of the application config file, which requires the ews
 * and sync elements and allows an optional api element. ToString renders the sync options as
 * tab-indented lines for logging. It adds a warning when dry-run mode is on, and shows the local
 * API address only when a positive port is configured.
 */
using System.Configuration;
using System.Text;

namespace ExchangeBookingSyncService.Configuration
{
    public class ServiceConfigurationSection : ConfigurationSection
    {
        /// <summary>
        /// Declared private, so only this class can read it; when the recylingEnabled attribute is
        /// absent, it reads as true.
        /// </summary>
        [ConfigurationProperty("recylingEnabled", DefaultValue = true, IsRequired = false)]
        private bool RecyclingEnabled
        {
            get { return (bool)this["recylingEnabled"]; }
            set { this["recylingEnabled"] = value; }
        }
        
        [ConfigurationProperty("ews", IsRequired = true)]
        public EwsConfigurationElement EwsConfiguration
        {
            get { return (EwsConfigurationElement)this["ews"]; }
            set { this["ews"] = value; }
        }
        
        [ConfigurationProperty("sync", IsRequired = true)]
        public SynchronizationConfigurationElement SyncConfiguration
        {
            get { return (SynchronizationConfigurationElement)this["sync"]; }
            set { this["sync"] = value; }
        }

        [ConfigurationProperty("api", IsRequired = false)]
        public ApiConfigurationElement ApiConfiguration
        {
            get { return (ApiConfigurationElement)this["api"]; }
            set { this["api"] = value; }
        }

        public override string ToString()
        {
            var sb = new StringBuilder();
            sb.AppendLine();
            sb.Append("\tSync option - local sync detection enabled: ").Append(SyncConfiguration.PerformLocalSyncDetection).AppendLine();
            sb.Append("\tSync option - dry-run mode enabled: ").Append(SyncConfiguration.DryRun).AppendLine();
            sb.Append("\tSync option - skip past appointments on initial sync: ").Append(SyncConfiguration.SkipPastAppointmentsOnInitialSync).AppendLine();
            if (true == SyncConfiguration.DryRun)
                sb.AppendLine("\tWARNING: In dry-run mode, synchronization will not be performed!");

            if (ApiConfiguration.Port > 0)
            {
                sb.Append("\tAPI is available at: http://localhost:").Append(ApiConfiguration.Port).AppendLine("/");
            }
            
            return sb.ToString();
        }
    }
}
