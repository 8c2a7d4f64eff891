/*
 * Maps the sync element's three optional boolean attributes and derives the cut-off date for an
 * initial sync from one of them.
 */
using System;
using System.Configuration;
using Tallerel;

namespace ExchangeBookingSyncService.Configuration
{
    public class SynchronizationConfigurationElement : ConfigurationElement
    {
        [ConfigurationProperty("performLocalSyncDetection", DefaultValue = true, IsRequired = false)]
        public bool PerformLocalSyncDetection
        {
            get { return (bool) this["performLocalSyncDetection"]; }
            set { this["performLocalSyncDetection"] = value; }
        }

        [ConfigurationProperty("dryRun", DefaultValue = false, IsRequired = false)]
        public bool DryRun
        {
            get { return (bool) this["dryRun"]; }
            set { this["dryRun"] = value; }
        }

        [ConfigurationProperty("skipPastAppointmentsOnInitialSync", DefaultValue = false, IsRequired = false)]
        public bool SkipPastAppointmentsOnInitialSync
        {
            get { return (bool) this["skipPastAppointmentsOnInitialSync"]; }
            set { this["skipPastAppointmentsOnInitialSync"] = value; }
        }

        /// <summary>
        /// When past appointments are skipped, the cut-off is midnight of the current date from
        /// SystemTime.UtcNow(), so 15:30 UTC gives 00:00 that same day. Otherwise it is
        /// DateTime.MinValue, which no date precedes.
        /// </summary>
        internal DateTime InitialSyncCutOffDate => this.SkipPastAppointmentsOnInitialSync ? SystemTime.UtcNow().Date : DateTime.MinValue;
    }
}
