/*
 * Maps the ews element of the service configuration section; its optional loggingEnabled attribute
 * defaults to false.
 */
using System.Configuration;

namespace ExchangeBookingSyncService.Configuration
{
    public class EwsConfigurationElement : ConfigurationElement
    {
        [ConfigurationProperty("loggingEnabled", DefaultValue = false, IsRequired = false)]
        public bool LoggingEnabled
        {
            get { return (bool)this["loggingEnabled"]; }
            set { this["loggingEnabled"] = value; }
        }
    }
}
