/*
 * Hosts App as a Topshelf Windows service. Main installs an unhandled-exception logger that
 * ignores cancellations, then runs the host and returns its exit code. Starting launches
 * App.RunAsync on a background task tied to one static cancellation source. Stopping cancels that
 * source and waits up to 30 seconds. Both the task and the source are disposed only once the task
 * has finished.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using ExchangeBookingSyncService.Configuration;
using Tallerel;
using Topshelf;

namespace ExchangeBookingSyncService
{
	static class Program
	{
		static void Main()
		{
			AppDomain.CurrentDomain.UnhandledException += (sender, eventArgs) =>
			{
				var ex = eventArgs.ExceptionObject as Exception;
				// Cancellations from a service stop are expected, so they are not logged as
				// errors.
				if (IsCancellationException(ex)) return;

				Log.Error(UnhandledLogEvents.ProgramMainUnhandledExceptions, "Unhandled exception in Program Main().",
					new
					{
						eventArgs.IsTerminating,
						ExceptionMessage = ex?.ToAggregatedErrorMessage() ?? ex?.Message,
						ExceptionType = ex?.GetType().ToString()
					}, ex);
			};

			Environment.ExitCode = (int)HostFactory.New(ConfigureServiceHost).Run();
		}

		static readonly System.Threading.CancellationTokenSource _cancellationTokenSource = new System.Threading.CancellationTokenSource();
		private static Task _task;

		private static void ConfigureServiceHost(Topshelf.HostConfigurators.HostConfigurator hostConfig)
		{
			hostConfig.Service<App>(serviceConfig =>
			{
				serviceConfig.ConstructUsing(() => new App());
				serviceConfig.WhenStarted(OnStarted);
				serviceConfig.WhenStopped(OnStopped);
			})
				.DependsOnMsmq()						
				.StartAutomaticallyDelayed();

			hostConfig.SetDescription("Provides synchronization infrastructure for users' Exchange calendar items and meetings in Tallerel Planner.");
			hostConfig.SetStartTimeout(TimeSpan.FromMinutes(2));
			hostConfig.SetStopTimeout(TimeSpan.FromMinutes(2));

			// Recovery
			hostConfig.EnableServiceRecovery(recorveryConfig =>
			{
				recorveryConfig.OnCrashOnly();
				// RestartService takes the restart delay in whole minutes, here 2.
				recorveryConfig.RestartService((int)TimeSpan.FromMinutes(2).TotalMinutes);
			});
		}

		private static void OnStarted(App context)
		{
			// RunAsync is not awaited, so OnStarted returns while the job keeps running.
			_task = Task.Run(() => context.RunAsync(_cancellationTokenSource.Token), _cancellationTokenSource.Token);

			Console.WriteLine(@"Service version: " + Config.Version);			
			Console.WriteLine(Config.GetCurrentConfigurationSettings());

			if (Config.ReadSynchronizationConfiguration().DryRun)
			{
				Console.WriteLine(@"WARNING: The service is running in dry-mode.");
			}
		}

		private static void OnStopped(App context)
		{
			Log.Info(UncategorizedLogEvents.Uncategorized_14, "Stopping application.");

			_cancellationTokenSource.Cancel();
			try
			{
				// Wait returns false after 30 seconds instead of throwing, and task faults arrive
				// wrapped in an AggregateException.
				_task.Wait(TimeSpan.FromSeconds(30));
			}
			catch (Exception e) when (IsCancellationException(e))
			{
				Console.WriteLine(e.Message);
			}
			finally
			{
				// Both are static and disposed here once the job has ended, so the service cannot be
				// started again in the same process; a job still running keeps its token source.
				if (_task.IsCompleted)
				{
					_task.Dispose();
					_cancellationTokenSource.Dispose();
				}
			}
		}

		private static bool IsCancellationException(Exception exception)
		{
			// An aggregate counts as a cancellation only if every flattened inner exception is
			// one.
			if (exception is AggregateException aggEx)
				return aggEx.Flatten().InnerExceptions.All(x => x is OperationCanceledException || x is TaskCanceledException);

			return exception is OperationCanceledException || exception is TaskCanceledException;
		}
	}
}
