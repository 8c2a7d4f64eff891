// Stand-in for Topshelf's host configuration: the settings Program.cs makes are kept, and only the
// service's construction, start and stop are acted on.
using System;
using System.Collections.Generic;

namespace Topshelf.HostConfigurators
{
    public class HostConfigurator
    {
        private readonly List<string> _dependencies = new List<string>();

        public ServiceConfigurator ServiceConfigurator { get; private set; }
        public string Description { get; private set; }
        public TimeSpan StartTimeout { get; private set; }
        public TimeSpan StopTimeout { get; private set; }
        public bool StartsAutomaticallyDelayed { get; private set; }
        public IReadOnlyList<string> Dependencies => _dependencies;
        public ServiceRecoveryConfigurator Recovery { get; private set; }

        public HostConfigurator Service<T>(Action<ServiceConfigurator<T>> configure) where T : class
        {
            var serviceConfigurator = new ServiceConfigurator<T>();
            configure(serviceConfigurator);
            ServiceConfigurator = serviceConfigurator;
            return this;
        }

        public HostConfigurator DependsOnMsmq()
        {
            _dependencies.Add("MSMQ");
            return this;
        }

        public HostConfigurator StartAutomaticallyDelayed()
        {
            StartsAutomaticallyDelayed = true;
            return this;
        }

        public void SetDescription(string description)
        {
            Description = description;
        }

        public void SetStartTimeout(TimeSpan timeout)
        {
            StartTimeout = timeout;
        }

        public void SetStopTimeout(TimeSpan timeout)
        {
            StopTimeout = timeout;
        }

        public void EnableServiceRecovery(Action<ServiceRecoveryConfigurator> configure)
        {
            Recovery = new ServiceRecoveryConfigurator();
            configure(Recovery);
        }
    }

    public class ServiceRecoveryConfigurator
    {
        public bool CrashOnly { get; private set; }

        /// <summary>
        /// Delay in minutes before the service is restarted; null when no restart is configured.
        /// </summary>
        public int? RestartDelayInMinutes { get; private set; }

        public void OnCrashOnly()
        {
            CrashOnly = true;
        }

        public void RestartService(int delayInMinutes)
        {
            RestartDelayInMinutes = delayInMinutes;
        }
    }
}
