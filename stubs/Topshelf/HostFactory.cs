// Stand-in for Topshelf's HostFactory, Host and TopshelfExitCode: the service runs in the console
// until Ctrl+C or SIGTERM.
using System;
using Mono.Unix;
using Mono.Unix.Native;
using Topshelf.HostConfigurators;

namespace Topshelf
{
    /// <summary>
    /// Topshelf's enum has more members, for install and control outcomes; only these two exist
    /// here.
    /// </summary>
    public enum TopshelfExitCode
    {
        Ok = 0,
        AbnormalExit = 1
    }

    public static class HostFactory
    {
        /// <summary>
        /// Reads no command line, unlike Topshelf's HostFactory, which parses verbs such as install
        /// and uninstall and can run the host as a Windows service.
        /// </summary>
        public static Host New(Action<HostConfigurator> configure)
        {
            var configurator = new HostConfigurator();
            configure(configurator);
            return new Host(configurator);
        }
    }

    public class Host
    {
        private readonly HostConfigurator _configurator;

        internal Host(HostConfigurator configurator)
        {
            _configurator = configurator;
        }

        /// <summary>
        /// Constructs and starts the service, waits for Ctrl+C or SIGTERM, then stops and disposes
        /// it. A failure to construct, start or stop ends the run with AbnormalExit.
        /// </summary>
        public TopshelfExitCode Run()
        {
            var service = _configurator.ServiceConfigurator;
            if (service == null)
            {
                Console.Error.WriteLine("No service has been configured.");
                return TopshelfExitCode.AbnormalExit;
            }

            var signals = new[] { new UnixSignal(Signum.SIGINT), new UnixSignal(Signum.SIGTERM) };
            try
            {
                try
                {
                    service.Start();
                }
                catch (Exception ex)
                {
                    Console.Error.WriteLine("The service failed to start: " + ex);
                    service.Dispose();
                    return TopshelfExitCode.AbnormalExit;
                }

                Console.WriteLine("The service is running; press Control+C to stop it.");
                var index = UnixSignal.WaitAny(signals);
                Console.WriteLine("Stopping the service (" + signals[index].Signum + ")...");

                try
                {
                    service.Stop();
                }
                catch (Exception ex)
                {
                    Console.Error.WriteLine("The service failed to stop: " + ex);
                    return TopshelfExitCode.AbnormalExit;
                }
                finally
                {
                    service.Dispose();
                }

                return TopshelfExitCode.Ok;
            }
            finally
            {
                foreach (var signal in signals)
                {
                    signal.Dispose();
                }
            }
        }
    }
}
