// Stand-in for Topshelf's host configuration: only the service's construction, start and stop are
// acted on; the other settings Program.cs makes are accepted and ignored.
using System;

namespace Topshelf.HostConfigurators
{
    public class HostConfigurator
    {
        public ServiceConfigurator ServiceConfigurator { get; private set; }

        public HostConfigurator Service<T>(Action<ServiceConfigurator<T>> configure) where T : class
        {
            var serviceConfigurator = new ServiceConfigurator<T>();
            configure(serviceConfigurator);
            ServiceConfigurator = serviceConfigurator;
            return this;
        }

        public HostConfigurator DependsOnMsmq() => this;

        public HostConfigurator StartAutomaticallyDelayed() => this;

        public void SetDescription(string description)
        {
        }

        public void SetStartTimeout(TimeSpan timeout)
        {
        }

        public void SetStopTimeout(TimeSpan timeout)
        {
        }

        /// <summary>
        /// The recovery methods here do nothing; in Topshelf they set the installed Windows
        /// service's restart actions on failure.
        /// </summary>
        public void EnableServiceRecovery(Action<ServiceRecoveryConfigurator> configure)
        {
            configure(new ServiceRecoveryConfigurator());
        }
    }

    public class ServiceRecoveryConfigurator
    {
        public void OnCrashOnly()
        {
        }

        public void RestartService(int delayInMinutes)
        {
        }
    }
}
