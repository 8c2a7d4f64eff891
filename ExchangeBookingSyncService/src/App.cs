/*
 * Starts the booking sync service and keeps it running until disposed. The static constructor runs
 * once per process and sets up the shared calendar monitor manager, the autodiscover lookup and
 * the dependency resolver. RunAsync then works in a fixed order: it waits for a compatible
 * database, starts the self-hosted API on a chosen port and stores that port in the database, and
 * waits for a queue prefix and EWS settings. After that it builds the meeting cache, links the
 * change handlers and starts a calendar monitor for each organizer found.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using ExchangeBookingSyncService.Configuration;
using ExchangeBookingSyncService.Ews;
using ExchangeBookingSyncService.Messaging;
using ExchangeWebServicesAbstractions;
using Nancy.Hosting.Self;
using CalteRo;
using Tallerel;
using Tallerel.Diagnostics;
using Tallerel.Interchange.Messaging;
using Tallerel.IO;
using Tallerel.Utils;

namespace ExchangeBookingSyncService
{
    public class App : IDisposable
    {
        private static readonly CalendarMonitorStateRepository _calendarMonitorStateRepository;
        private static readonly AutodiscoverServiceUrlProvider _autodiscoverServiceUrlProvider;
        private NancyHost _nancyHost;

        /// <summary>
        /// Runs before the first use of App. MonitorManager is static, so every App instance shares
        /// one manager, and calling Dispose on any instance disposes it for all of them.
        /// </summary>
        static App()
        {
            _calendarMonitorStateRepository = new DefaultCalendarMonitorStateRepository("UserCalendarMonitor", DatabaseContext.CreateOpenedDbConnection);
            // The provider takes the same state repository as the manager. It also takes a lambda,
            // so it reads the EWS configuration each time it needs it rather than once at startup.
            _autodiscoverServiceUrlProvider = new DomainAwareAutodiscoverServiceUrlProvider(Factory.CreateAutodiscoverService, () => Config.GetEwsConfiguration(), _calendarMonitorStateRepository);

            MonitorManager = new CalendarMonitorManager(
                _calendarMonitorStateRepository,
                Factory.CreateExchangeService,
                () => new DatabaseAppointmentIdMap(),
                new ExchangeUserSettingsProvider(
                    () =>
                    {
                        // This factory runs each time an autodiscover service is needed, so a
                        // changed EWS URL takes effect without a restart.
                        var ewsConfig = Config.GetEwsConfiguration();
                        Uri url = null;
                        var ewsUrl = ewsConfig.Url;
                        if (!string.IsNullOrEmpty(ewsUrl) && Uri.TryCreate(ewsUrl, UriKind.Absolute, out var ewsUri))
                        {
                            _autodiscoverServiceUrlProvider.TryGetAutodiscoverUri(ewsUri, out url);
                        }

                        var service = Factory.CreateAutodiscoverService();
                            // Stays null unless the configured EWS URL is non-empty and an
                            // absolute URI. Otherwise it holds whatever the lookup assigned
                            // through its out argument.
                            service.Url = url;
                        return service;
                    },
                    () => Factory.CreateExchangeService(),
                    Config.GetEwsConfiguration));

            //Make sure there's no connection limit set
            ServicePointManager.DefaultConnectionLimit = Int32.MaxValue;

            // This must run before RunAsync, because CopyFileBasedIdMapToDatabase resolves
            // IStoragePathProvider through IoC.
            IoC.Initialize(new StructureMapDependencyResolver());

            DebugAssertFailedLoggingTraceListener.Enable();
        }

                /// <summary>
                /// Set only partway through RunAsync, so it is null before then. Unlike
                /// MonitorManager, it belongs to each instance.
                /// </summary>
                internal MeetingCache MeetingCache { get; private set; }

        internal static CalendarMonitorManager MonitorManager { get; }

        public async Task RunAsync(CancellationToken cancellationToken)
        {
            Log.Info(UncategorizedLogEvents.Uncategorized_0, Environment.NewLine);
            Log.Info(UncategorizedLogEvents.Uncategorized_1, "Starting service...");
            Log.Info(UncategorizedLogEvents.Uncategorized_2, $"Service version: {Config.Version}");
            Log.Info(UncategorizedLogEvents.Uncategorized_3, $"Current configuration settings: {Config.GetCurrentConfigurationSettings()}");
            Log.Info(UncategorizedLogEvents.Uncategorized_4, $"Deployment environment: {DeploymentEnvironment.Instance}");


            var hostConfiguration = new HostConfiguration
            {
                UnhandledExceptionCallback = ex =>
                {
                    Log.Error(UncategorizedLogEvents.Uncategorized_488, $"Error occurred while serving a request in API endpoint", ex);
                }
            };

            // wait for database creation
            while (!await DatabaseContext.ExistsAsync(cancellationToken))
            {
                Log.Info(UncategorizedLogEvents.Uncategorized_5, "The database doesn't exist. Assuming service was installed before web application. Re-testing for existence in 5 seconds...");
                await Task.Delay(TimeSpan.FromSeconds(5), cancellationToken);
            }

            // Both waits poll every 5 seconds with no limit. Cancelling the token makes Task.Delay
            // throw OperationCanceledException, which ends RunAsync.
            while (!await DatabaseContext.IsCompatibleVersionAsync(cancellationToken))
            {
                Log.Info(UncategorizedLogEvents.Uncategorized_6, "The database is incompatible with this version. Please upgrade the database immediately. Re-testing compatibility in 5 seconds...");
                await Task.Delay(TimeSpan.FromSeconds(5), cancellationToken);
            }

            hostConfiguration.UrlReservations.CreateAutomatically = true;

            // The port is chosen before the host starts; see AssignApiPortAsync for how.
            var apiPort = await AssignApiPortAsync(cancellationToken);

            var apiUri = $"http://localhost:{apiPort}";

            try
            {
                _nancyHost = new NancyHost(hostConfiguration, new Uri(apiUri));
                _nancyHost.Start();
                // The port is written to the database only after Start succeeds, so a failed start
                // records nothing.
                await BroadcastApiPortAsync(apiPort, cancellationToken);
            }
            catch (HttpListenerException ex) when (ex.ErrorCode == 32)
            {
                // Only HttpListenerException error code 32 is logged here. It is rethrown so
                // startup fails, and any other exception passes up without this message.
                Log.Error(UncategorizedLogEvents.Uncategorized_489, $"The port {apiPort} is already in use! If a specific port was specified in the configuration file, please verify that is intended.");
                throw;
            }

            Console.WriteLine($"API is available at: {apiUri}/");
            Log.Info(UncategorizedLogEvents.Uncategorized_7, $"API is available at: {apiUri}/");
            string queuePrefix;
            // The database context stays open for the whole wait, which re-checks every 30
            // seconds.
            using (var db = await DatabaseContext.CreateAsync(cancellationToken))
            {
                // wait for db configuration
                while ((queuePrefix = await db.LoadMessageQueuePrefixConfigurationAsync(cancellationToken)) == null)
                {
                    Log.Info(UncategorizedLogEvents.Uncategorized_8, "MessageQueuePrefix has not been defined in database. Re-testing for existence in 30 seconds...");
                    await Task.Delay(TimeSpan.FromSeconds(30), cancellationToken);
                }
            }

            // The queue is enabled only once a prefix exists. Instance must be set before the
            // notification handler subscribes below.
            MessageQueue.Instance = MessageQueue.Enable(queuePrefix);

            EwsConfiguration ewsConfiguration;
            // Acts only as a gate: monitoring is not set up until an EWS account exists,
            // re-checked every 10 seconds.
            while ((ewsConfiguration = Config.GetEwsConfiguration()) == null)
            {
                Log.Info(UncategorizedLogEvents.Uncategorized_9, "An EWS service account hasn't been configured yet. Re-testing for existence in 10 seconds...");
                await Task.Delay(TimeSpan.FromSeconds(10), cancellationToken);
            }

            // The cache gets a loader delegate rather than data, so the cache decides when
            // meetings are read. Each load opens and disposes its own synchronous database
            // context.
            MeetingCache = new MeetingCache(() => Executor<System.Collections.Generic.IEnumerable<MeetingMetaData>>.Retry(3, () =>
            {
                using (var db = DatabaseContext.Create())
                {
                    return db.LoadExchangeRelatedMeetings();
                }
            }));

            // Both handlers subscribe before StartMonitoring. Organizer changes from monitors flow
            // into the cache, and queue notifications reach a handler that holds both the cache
            // and the manager.
            MonitorManager.AppointmentChanged += new OrganizerAppointmentChangedHandler(MeetingCache);
            MessageQueue.Instance.MeetingNotificationReceived += new BookingMeetingChangedHandler(MeetingCache, MonitorManager);

            // Runs before any monitor is added, so existing file-based IDs are in the database
            // first.
            CopyFileBasedIdMapToDatabase();

            var watch = Stopwatch.StartNew();
            Log.Info(UncategorizedLogEvents.Uncategorized_10, "Looking up meeting owners...");
            var meetingOwners = MeetingCache.GetAllMeetings()
                .Where(m => !string.IsNullOrEmpty(m.OrganizerSmtpAddress) && EmailValidator.Default.IsValidEmail(m.OrganizerSmtpAddress) && m.EndUtc >= SystemTime.UtcNow() && (m.Participants.Count(x => x.IsExchangeResource ?? false) == 0 || m.EwsId != null))
                .Select(m => ExchangeAccount.AssumeResolved(m.OrganizerSmtpAddress))
                .DistinctBy(d => d.SmtpAddress, StringComparer.OrdinalIgnoreCase).ToList();
            Log.Info(UncategorizedLogEvents.Uncategorized_11, $"Meeting owner lookup completed in {watch.ElapsedMilliseconds} ms.");

            Log.Info(UncategorizedLogEvents.Uncategorized_12, $"Setting up calendar monitors for {meetingOwners.Count} users...");

            // Read once and applied to every monitor.
            DateTime initialSyncCutOff = Config.ReadSynchronizationConfiguration().InitialSyncCutOffDate;

            foreach (var meetingOwner in meetingOwners)
            {
                MonitorManager.AddMonitor(meetingOwner, new CalendarMonitoringOptions { InitialSyncCutOff = initialSyncCutOff });
            }

            MonitorManager.StartMonitoring();
        }

        /// <summary>
        /// A non-zero configured port is returned without checking it. For 0, the port stored in
        /// the database is reused if nothing is listening on it; otherwise an OS-chosen port is
        /// used. Example: config 0, stored 8085, and a listener accepts on 8085, so a new port is
        /// picked.
        /// </summary>
        private static async Task<int> AssignApiPortAsync(CancellationToken cancellationToken)
        {
            var apiPort = Config.ApiPort;
            if (apiPort == 0)
            {
                using (var db = await DatabaseContext.CreateAsync(cancellationToken))
                {
                    apiPort = await db.GetCurrentSyncApiEndpointPortAsync(cancellationToken);

                    // && binds tighter than ||, so this reads (stored > 0 and in use) or stored ==
                    // 0.
                    if (apiPort > 0 && !await IsTcpPortFreeAsync(apiPort) || apiPort == 0)
                    {
                        apiPort = GetFreeTcpPort();
                    }
                }
            }

            return apiPort;
        }

        private static int GetFreeTcpPort()
        {
            // Port 0 asks the OS for any free port. The listener stops at once to release that
            // port for the API host.
            var tcpListener = new TcpListener(IPAddress.Loopback, 0);
            tcpListener.Start();
            var port = ((IPEndPoint)tcpListener.LocalEndpoint).Port;
            tcpListener.Stop();
            return port;
        }

        private static async Task<bool> IsTcpPortFreeAsync(int port)
        {
            using (var tcpClient = new TcpClient())
            {
                try
                {
                    // A successful connect means something is listening, so the port is reported
                    // busy. Any exception, such as a refused connection, counts as free.
                    await tcpClient.ConnectAsync("127.0.0.1", port);
                    return false;
                }
                catch (Exception)
                {
                    return true;
                }
            }
        }

        /// <summary>
        /// A one-time migration. If an IdMap folder exists under the storage path, its IDs are
        /// imported into the database, and it is then copied to a sibling Backup_IdMap folder,
        /// replacing any earlier backup. The original is deleted last, so later startups skip this.
        /// If the import fails, the folder stays and the next start retries. Errors are logged and
        /// swallowed so startup continues.
        /// </summary>
        private void CopyFileBasedIdMapToDatabase()
        {
            var pathProvider = IoC.Resolve<IStoragePathProvider>();
            var dictionaryPath = new DirectoryPath(pathProvider.Path.Combine("IdMap").Path);

            if (!dictionaryPath.Exists)
            {
                return;
            }

            try
            {
                Log.Info(UncategorizedLogEvents.Uncategorized_13, "Copying Exchange IDs from file to database...");
                using (var idMap = new DatabaseAppointmentIdMap())
                {
                    idMap.ImportFromPersistentDictionary(dictionaryPath);
                }

                var backupPath = new DirectoryPath(System.IO.Path.GetFullPath(System.IO.Path.Combine(dictionaryPath.Path, "..", "Backup_" + dictionaryPath.Name)));
                if (backupPath.Exists)
                {
                    backupPath.Delete();
                }

                dictionaryPath.CopyTo(backupPath);
                dictionaryPath.Delete();
            }
            catch (Exception ex)
            {
                Log.Error(UncategorizedLogEvents.Uncategorized_490, "An an error occurred while copying file based id map to database.", ex);
            }
        }

        /// <summary>
        /// A failure is only logged, so the API keeps running even if the port was not stored.
        /// </summary>
        private async Task BroadcastApiPortAsync(int apiPort, CancellationToken cancellationToken)
        {
            try
            {
                using (var db = await DatabaseContext.CreateAsync(cancellationToken))
                {
                    await db.UpdateSyncApiEndpointPortAsync(apiPort, cancellationToken);
                }
            }
            catch (Exception ex)
            {
                Log.Error(UncategorizedLogEvents.Uncategorized_491, "Failed to broadcast API port.", ex);
            }
        }

        /// <summary>
        /// Disposes the static manager, which every App instance shares.
        /// </summary>
        public void Dispose()
        {
            MonitorManager.Dispose();
            MessageQueue.Instance?.Dispose();
            _nancyHost?.Dispose();
        }
    }
}
