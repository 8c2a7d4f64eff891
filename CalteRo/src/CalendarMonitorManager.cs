/*
 * Keeps one CalendarMonitor per ExchangeAccount and sorts the monitored accounts into streaming
 * subscription groups keyed by grouping information, then routes each group's events back to the
 * matching monitor. Monitors may be added before StartMonitoring. That background start resolves
 * and deduplicates accounts and partitions them into groups. It then registers every group's
 * handlers before any group subscribes, and finally starts each monitor on the shared
 * initialization queue. Monitors whose initialization or subscription fails go to an error queue
 * built around that same initialization queue. Locking on _calendarMonitors guards the monitor
 * map, and locking on _subscriptionGroups guards group creation and removal; a timer logs a
 * diagnostics summary once the monitors settle.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using ExchangeWebServicesAbstractions;
using Microsoft.Exchange.WebServices.Data;
using Tallerel;
using Tallerel.Javascript;
using Tallerel.PersistentQueues.Sql;
using Tallerel.Processing;
using Tallerel.Threading;

namespace CalteRo
{
	public class CalendarMonitorManager : IDisposable
	{
		private readonly CalendarMonitorStateRepository _stateRepository;
		private readonly Func<ExchangeAccount, ExchangeBaseService> _serviceFactory;
		private readonly IExchangeUserSettingsProvider _settingProvider;
		private readonly IStreamingSubscriptionInfoProvider _subscriptionInfoProvider;
		private readonly CalendarMonitorErrorQueue _monitorErrorQueue;
		/// <summary>
		/// The provider runs on first use of ExchangeIdMap, at most once, and not at all until
		/// then; ShutDown also reads it.
		/// </summary>
		private readonly Lazy<AppointmentIdMap> _ewsIdToCleanGlobalObjectIdMap;
		/// <summary>
		/// Keyed by ExchangeAccount equality, and every access locks on this dictionary; duplicates
		/// by monitor SmtpAddress are filtered separately in AddMonitor and StartMonitoring.
		/// </summary>
		private readonly Dictionary<ExchangeAccount, CalendarMonitor> _calendarMonitors = new Dictionary<ExchangeAccount, CalendarMonitor>();
		/// <summary>
		/// Keyed by group id (grouping information); it is read without a lock from event handlers,
		/// while group creation and removal also lock on this object.
		/// </summary>
		private readonly ConcurrentDictionary<string, StreamingSubscriptionGroup> _subscriptionGroups = new ConcurrentDictionary<string, StreamingSubscriptionGroup>();
		private readonly CalendarMonitorInitializationQueue _monitorInitializationQueue = new CalendarMonitorInitializationQueue();
		/// <summary>
		/// Maps an item's old id to the new id reported by CalendarItemIdChanged; each entry is
		/// consumed once by GetPotentiallyChangedItemId.
		/// </summary>
		private readonly ConcurrentDictionary<ItemId, ItemId> _movedItemIdMap = new ConcurrentDictionary<ItemId, ItemId>();
		private readonly Timer _diagnosticsTimer;
		/// <summary>
		/// Becomes true only at the end of the background StartMonitoring work; AddMonitor uses it
		/// to decide whether a new monitor is started at once or only stored.
		/// </summary>
		private bool _isMonitoring;
		/// <summary>
		/// Lets the diagnostics timer wait until no monitor has been added for a minute; it stays
		/// DateTime.MinValue until the first AddMonitor, so that condition holds from the start.
		/// </summary>
		private DateTime _lastMonitorAddedAt;


		public event EventHandler<InvalidExchangeAccountDetectedEventArgs> InvalidExchangeAccountDetected;
		public event EventHandler<AppointmentChangedEventArgs> AppointmentChanged;
		private AppointmentIdMap ExchangeIdMap => _ewsIdToCleanGlobalObjectIdMap.Value;
		internal Func<ExchangeAccount, ExchangeBaseService> ServiceFactory => _serviceFactory;
		internal IExchangeUserSettingsProvider UserSettingsProvider => _settingProvider;
		internal CalendarMonitorStateRepository CalendarMonitorStateRepository => _stateRepository;
		public bool IsMonitoring => _isMonitoring;


		static CalendarMonitorManager()
		{
			// Lifts the process-wide per-host cap on concurrent HTTP connections, so the many
			// requests to one Exchange host are not queued behind the default limit.
			ServicePointManager.DefaultConnectionLimit = int.MaxValue;
		}

		public CalendarMonitorManager(
			CalendarMonitorStateRepository stateRepository,
			Func<ExchangeAccount,
			ExchangeBaseService> serviceFactory,
			Func<AppointmentIdMap> appointmentIdProvider,
			IExchangeUserSettingsProvider settingProvider)
		{
			if(stateRepository == null) throw new ArgumentNullException(nameof(stateRepository));
			if(serviceFactory == null) throw new ArgumentNullException(nameof(serviceFactory));


			_stateRepository = stateRepository;
			_serviceFactory = serviceFactory;
			_ewsIdToCleanGlobalObjectIdMap = new Lazy<AppointmentIdMap>(appointmentIdProvider);
			_settingProvider = settingProvider;

			// The info provider reads each account's persisted subscription state through
			// GetMonitorFor.
			_subscriptionInfoProvider = new StreamingSubscriptionInfoProvider(_settingProvider, account => this.GetMonitorFor(account).State);

			_monitorErrorQueue = new CalendarMonitorErrorQueue(_monitorInitializationQueue);
			// The failing task is the monitor itself; it is logged and then handed to
			// MoveToErrorQueue with the exception.
			_monitorInitializationQueue.ProcessingFailed += (sender, args) =>
			{
				Log.Error(
					UncategorizedLogEvents.Uncategorized_769,
					args.Task.FormatLogMessage("Initialization of CalendarMonitor failed."),
					args.Exception);

				MoveToErrorQueue(args.Task, args.Exception);
			};

			// Once more than a minute has passed since the last AddMonitor and no monitor is
			// initializing or pending initialization, the callback logs the summary and backs off
			// to every 12 hours; otherwise it checks again in 30 seconds. Example: with the last
			// monitor added at time T, checks keep coming every 30 seconds until after T plus one
			// minute and until every monitor has finished initializing.
			_diagnosticsTimer = new Timer(
				cb =>
				{
					var monitors = GetMonitors().ToList();

					if (_lastMonitorAddedAt.AddMinutes(1) < SystemTime.UtcNow()
						&& monitors.All(x => !x.IsInitializing && !x.IsPendingInitialization))
					{
						try
						{
							var diagnostics = GetSummaryDiagnostics(monitors);

							Log.Info(UncategorizedLogEvents.Uncategorized_170, diagnostics);
						}
						catch (Exception excep)
						{
							Log.Error(UncategorizedLogEvents.Uncategorized_544, "Error occurred while logging periodic summary diagnostics:", excep);
						}

						// Change replaces both the due time and the period; AddMonitor never
						// touches the timer, so a later add does not shorten this wait.
						_diagnosticsTimer.Change(TimeSpan.FromHours(12), TimeSpan.FromHours(12));
					}
					else
					{
						_diagnosticsTimer.Change(TimeSpan.FromSeconds(30), TimeSpan.FromSeconds(30));
					}
				});

			// The first check comes after 30 minutes; the 30-second period only lasts until the
			// callback reschedules itself.
			_diagnosticsTimer.Change(TimeSpan.FromMinutes(30), TimeSpan.FromSeconds(30));
		}

		public void AddMonitor(ExchangeAccount account, CalendarMonitoringOptions options)
		{
			if(account == null) throw new ArgumentNullException(nameof(account));

			// Stamped before the lock, even when the account is then skipped, so every add attempt
			// delays the diagnostics summary.
			_lastMonitorAddedAt = SystemTime.UtcNow();

			lock(_calendarMonitors)
			{
				if(_calendarMonitors.TryGetValue(account, out var monitor))
				{
					Log.Info(UncategorizedLogEvents.Uncategorized_171, $"Skipping monitor creation for an added user account, as the account is already monitored: {account.SmtpAddress}");
					return;
				}

				monitor = new CalendarMonitor(this, account)
				{
					InitialSyncCutOff = options.InitialSyncCutOff
				};

				// Before monitoring starts, the monitor is only stored; StartMonitoring later
				// resolves it, removes duplicates and starts it.
				if(_isMonitoring)
				{
					// Skips the account only when resolution fails and its status is
					// InvalidAccount; other resolution failures still get a monitor here.
					if(!_settingProvider.Resolve(account) && account.Status == ExchangeAccountResolutionStatus.InvalidAccount)
					{
						Log.Info(UncategorizedLogEvents.Uncategorized_172, $"Skipping monitor creation for an added user account, as it cannot be found in Exchange: {account.SmtpAddress}");

						InvalidExchangeAccountDetected?.Invoke(this, new InvalidExchangeAccountDetectedEventArgs(account));
						ExchangeContext.AddCalendarAsNonExisting(account.SmtpAddress);
						return;
					}

					// This second duplicate check catches a different ExchangeAccount key whose
					// monitor has the same SmtpAddress, ignoring case.
					if(GetMonitors().Any(x => string.Equals(x.SmtpAddress, monitor.SmtpAddress, StringComparison.OrdinalIgnoreCase)))
					{
						Log.Info(UncategorizedLogEvents.Uncategorized_173, "Skipping monitor creation for an added user account, as the account is already monitored: " + monitor.SmtpAddress + " (" + account.SmtpAddress + ")");
						return;
					}

					_calendarMonitors[account] = monitor;
					monitor.StartMonitoring(_monitorInitializationQueue);
				}
				else
				{
					_calendarMonitors[account] = monitor;
				}
			}
		}

		public void RemoveMonitor(ExchangeAccount account)
		{
			if(account == null) throw new ArgumentNullException(nameof(account));

			// An account that is not monitored has nothing to remove.
			var monitor = GetMonitorFor(account);
			if(monitor == null)
				return;

			// The group lock makes removing the user and discarding an emptied group atomic with
			// respect to GetOrCreateSubscriptionGroup, which takes the same lock.
			lock(_subscriptionGroups)
			{
				if(TryGetUserSubscriptionGroup(monitor, out var subscriptionGroup))
				{
					subscriptionGroup.RemoveUser(account);
					if(subscriptionGroup.IsEmpty)
					{
						subscriptionGroup.Dispose();

						Log.Info(UncategorizedLogEvents.Uncategorized_174,
							$"Removing empty subscription group '{subscriptionGroup.GroupId}'");

						_subscriptionGroups.TryRemove(subscriptionGroup.GroupId);
					}
				}
			}

			// Disposal runs outside both locks, and this method does not itself remove the account
			// from _calendarMonitors.
			monitor.Dispose();
		}

		/// <summary>
		/// Returns at once; the work runs on SafeThreadPool and its exceptions go to the error
		/// callback. Because _isMonitoring stays false until that work ends, monitors added in the
		/// meantime are only stored, and the final loop starts them.
		/// </summary>
		public void StartMonitoring()
		{
			if(_isMonitoring)
				throw new InvalidOperationException("Monitoring is already started");

			SafeThreadPool.Execute(
				() =>
				{
					Log.Info(UncategorizedLogEvents.Uncategorized_175, "Monitoring started...");

					// Settings for all addresses are refreshed in one batch before each account is
					// resolved on its own.
					_settingProvider.RefreshSettings(GetMonitors().Select(x => x.SmtpAddress));

					lock(_calendarMonitors)
					{
						// Iterates over a list, so entries can be removed from the dictionary
						// inside the loop.
						foreach(var monitor in GetMonitors().ToList())
						{
							var account = monitor.Account;
							if(!_settingProvider.Resolve(account))
							{
								if(account.Status == ExchangeAccountResolutionStatus.InvalidAccount)
								{
									Log.Info(UncategorizedLogEvents.Uncategorized_176, $"Skipping monitor creation for an added user account, as it cannot be found in Exchange: {account.SmtpAddress}");

									_calendarMonitors.Remove(account);
									InvalidExchangeAccountDetected?.Invoke(this, new InvalidExchangeAccountDetectedEventArgs(account));
									ExchangeContext.AddCalendarAsNonExisting(account.SmtpAddress);
								}
								else
								{
									Log.Info(UncategorizedLogEvents.Uncategorized_177, $"Skipping monitor creation for an added user account, as it wasn't resolved succcefully: {account.ToSummary()}");
									_calendarMonitors.Remove(account);
								}
							}
						}

						// Groups the remaining monitors by SmtpAddress, ignoring case; any group
						// with more than one member is a duplicate set.
						var duplicateMonitoredAccounts =
							from monGroup in GetMonitors().GroupBy(x => x.SmtpAddress, StringComparer.OrdinalIgnoreCase)
							where monGroup.Count() > 1
							select monGroup;
						foreach(var group in duplicateMonitoredAccounts.ToList())
						{
							// Keeps the monitor whose account is resolved and whose SmtpAddress
							// equals its primary address, or else the first in the group. Example:
							// if an alias and the primary address are both monitored and resolved,
							// the primary one stays and the alias is removed.
							var defaultMonitor = group.FirstOrDefault(m => m.Account.IsResolved && m.Account.SmtpAddress == m.Account.PrimarySmtpAddress) ?? group.First();

							foreach(var monitor in group.Except(defaultMonitor.ToEnumerable()))
							{
								Log.Info(UncategorizedLogEvents.Uncategorized_178,
									"Skipping monitor creation for an added user account, as the account is already monitored: " +
									monitor.SmtpAddress + " (" + monitor.Account.SmtpAddress + ")");

								_calendarMonitors.Remove(monitor.Account);
							}
						}
					}

					Log.Info(UncategorizedLogEvents.Uncategorized_179, "Partitioning users into StreamingSubscriptionGroups...");
					try
					{
						// Each group gets a service factory that calls _serviceFactory with a null
						// account.
						var subscriptionGroups = StreamingSubscriptionGroup.Partition(
							GetMonitors().Select(x => x.Account),
							() => _serviceFactory(null),
							_subscriptionInfoProvider).ToList();

						// Every group is initialized before any group subscribes, because
						// SubscribeToSubscriptionGroup rejects groups that are not yet in
						// _subscriptionGroups, and handlers must be in place before Subscribe
						// raises events.
						foreach(var group in subscriptionGroups)
							this.InitSubscriptionGroup(group);
						foreach(var group in subscriptionGroups)
							this.SubscribeToSubscriptionGroup(group);
					}
					catch(Exception excep)
					{
						// A partitioning failure is only logged; the loop below still starts the
						// monitors, without any groups.
						Log.Error(UncategorizedLogEvents.Uncategorized_545, "An error occurred while attempting to partition accounts", excep);
					}

					Log.Info(UncategorizedLogEvents.Uncategorized_180, "Started initialization process of CalendarMonitors...");
					// The flag is set under the same lock as the monitors are started, so a monitor
					// added meanwhile is either started here or by AddMonitor.
					lock(_calendarMonitors)
					{
						foreach(var calendarMonitor in GetMonitors())
						{
							calendarMonitor.StartMonitoring(_monitorInitializationQueue);
						}

						_isMonitoring = true;
					}
				},
				excep => Log.Error(UncategorizedLogEvents.Uncategorized_546, "An unexpected exception occurred while starting calendar monitors: ", excep));
		}

		public string GetSummaryDiagnostics()
		{
			return GetSummaryDiagnostics(GetMonitors().ToList());
		}

		public void Resynchronize(ExchangeAccount account, DateTime initialSyncCutOff)
		{
			if(account == null) throw new ArgumentNullException(nameof(account));

			var monitor = GetMonitorFor(account);
			if(monitor == null)
				throw new InvalidOperationException("The account is not monitored: " + account.SmtpAddress);

			monitor.InitialSyncCutOff = initialSyncCutOff;
			monitor.Resynchronize();
		}

		/// <summary>
		/// Registers the group and wires four of its events to the manager; it must run before
		/// SubscribeToSubscriptionGroup for the same group.
		/// </summary>
		private void InitSubscriptionGroup(StreamingSubscriptionGroup subscriptionGroup)
		{
			Log.Info(UncategorizedLogEvents.Uncategorized_181, $"Initializing new subscription group '{subscriptionGroup.GroupId}'");

			_subscriptionGroups[subscriptionGroup.GroupId] = subscriptionGroup;

			subscriptionGroup.CalendarItemsChanged += (sender, args) =>
			{
				var monitor = GetMonitorFor(args.Account);
				// Changes for monitors that are missing or not ready are dropped; the group itself
				// is passed on as the sender.
				if(monitor != null && monitor.IsReady)
				{
					monitor.EventPublisher.Publish(subscriptionGroup);
				}
			};

			subscriptionGroup.CalendarItemIdChanged += (sender, args) =>
			{
				// If the same old id moves again before the entry is consumed, the last write
				// wins.
				_movedItemIdMap[args.OldItemId] = args.ItemId;
			};

			subscriptionGroup.AccountSubscriptionCreated += (sender, args) =>
			{
				var monitor = GetMonitorFor(args.Account);

				if(monitor == null)
				{
					Log.Error(UncategorizedLogEvents.Uncategorized_547, args.Account.FormatLogMessage("Subscription succeeded, but was unable to obtain the calendar monitor for the account."));
					return;
				}

				// Stored on State, which the subscription info provider reads, and persisted.
				monitor.State.SubscriptionGroup = args.SubscriptionInfo.SubscriptionGroup;
				monitor.State.SubscriptionId = args.SubscriptionInfo.SubscriptionId;

				monitor.PersistState();
			};

			// event handler for accounts whose subscription failed, e.g. because the GroupingInformation has changed
			// and the subscription ends up failing with error 331 or 339:
			subscriptionGroup.AccountSubscriptionFailed += (sender, args) =>
			{
				var source = (StreamingSubscriptionGroup)sender;

				Log.Info(UncategorizedLogEvents.Uncategorized_182, args.Account.FormatLogMessage("Received event from " + source.GroupId + " that user subscription failed."));

				// The group that reported the failure is disposed and dropped if it has no users
				// left.
				if(source.IsEmpty)
				{
					source.Dispose();

					Log.Info(UncategorizedLogEvents.Uncategorized_183, $"Removing empty subscription group '{source.GroupId}'");

					_subscriptionGroups.TryRemove(source.GroupId);
				}

				var monitor = GetMonitorFor(args.Account);
				if(monitor == null)
				{
					// An account with no monitor gets a new one, with an initial sync cutoff of
					// now, instead of having any state recovered.
					Log.Info(UncategorizedLogEvents.Uncategorized_184, args.Account.FormatLogMessage("Was unable to obtain the calendar monitor for the account. Adding a new calendar monitor for this account."));

					this.AddMonitor(args.Account, new CalendarMonitoringOptions
					{
						InitialSyncCutOff = SystemTime.UtcNow()
					});

					return;
				}

				// The stored ids are cleared and persisted, then settings for this address are
				// refreshed so the next grouping lookup sees current data.
				monitor.State.SubscriptionGroup = null;
				monitor.State.SubscriptionId = null;
				monitor.PersistState();

				Log.Info(UncategorizedLogEvents.Uncategorized_185, args.Account.FormatLogMessage("Refreshing auto discover information..."));
				_settingProvider.RefreshSettings(args.Account.SmtpAddress.ToEnumerable());

				// error 331 or 339 means the user's grouping information has changed,
				// so simply subscribe to the current group...
				// otherwise the monitor is moved to the error queue for re-initialization

				if((int)args.ErrorCode == 331 || (int)args.ErrorCode == 339)
				{
					Log.Info(UncategorizedLogEvents.Uncategorized_186, args.Account.FormatLogMessage("The error " + args.ErrorCode + " indicates that user's GroupingInformation has changed. Finding appropriate subscription group..."));

					// Looks the monitor up again; EnsureIsSubscribed joins or creates the group
					// that matches the refreshed grouping information.
					EnsureIsSubscribed(GetMonitorFor(args.Account));
				}
				else
				{
					Log.Info(UncategorizedLogEvents.Uncategorized_187, args.Account.FormatLogMessage("User subscription failed, but the error " + args.ErrorCode + " has no apparent recovery strategy."));

					// A monitor already pending initialization is not queued a second time.
					if(!monitor.IsPendingInitialization)
					{
						Log.Info(UncategorizedLogEvents.Uncategorized_188, args.Account.FormatLogMessage("Attempting to resolve the error " + args.ErrorCode + " by adding the calendar monitor to the error queue for re-initialization."));
						MoveToErrorQueue(monitor, args.Error);
					}
				}
			};
		}

		/// <summary>
		/// Throws if InitSubscriptionGroup has not registered the group; Subscribe failures are
		/// only logged, so a caller's loop over several groups carries on.
		/// </summary>
		internal void SubscribeToSubscriptionGroup(StreamingSubscriptionGroup subscriptionGroup)
		{
			if(!_subscriptionGroups.ContainsKey(subscriptionGroup.GroupId))
				throw new InvalidOperationException("Cannot subscribe to unknown subscription group. Use InitSubscriptionGroup before invoking this method.");

			try
			{
				Log.Info(UncategorizedLogEvents.Uncategorized_189, "Subscribing to subscription group " + subscriptionGroup.GroupId);
				subscriptionGroup.Subscribe();

				var status = subscriptionGroup.ConnectionStatus;
				if(status != StreamingSubscriptionConnectionStatus.Offline)
				{
					Log.Info(UncategorizedLogEvents.Uncategorized_190, $"After subscribing to group '{subscriptionGroup.GroupId}' it's ConnectionStatus was: {status}");
				}
			}
			catch(Exception excep)
			{
				Log.Error(UncategorizedLogEvents.Uncategorized_548, $"An error occurred while subscribing to group '{subscriptionGroup.GroupId}'", excep);
			}
		}

		/// <summary>
		/// Returns true when the account is already in a group or has been placed in one, even if
		/// AddUser reports it was already a member. Returns false after queueing the monitor as an
		/// error when no group id is available.
		/// </summary>
		internal bool EnsureIsSubscribed(CalendarMonitor monitor)
		{
			var state = monitor.State;
			if(!TryGetUserSubscriptionGroup(monitor, out var subscriptionGroup))
			{
				var subscriptionGroupId = state.SubscriptionGroup;
				// LookupGroupingInformation falls back to the catch-all group name, so this is
				// null only if the provider reports success with a null id.
				var updatedGroupingInformation = LookupGroupingInformation(monitor.SmtpAddress);

				// Example: stored group 'A' and lookup 'B' means the state becomes 'B', is
				// persisted, and the user joins group 'B'; if the lookup matches the stored group,
				// nothing is persisted.
				if(subscriptionGroupId != updatedGroupingInformation && updatedGroupingInformation != null)
				{
					subscriptionGroupId = updatedGroupingInformation;
					state.SubscriptionGroup = subscriptionGroupId;

					monitor.PersistState();
				}

				if(subscriptionGroupId != null)
				{
					subscriptionGroup = GetOrCreateSubscriptionGroup(subscriptionGroupId, out var created);

					if(subscriptionGroup.AddUser(monitor.Account))
					{
						Log.Info(UncategorizedLogEvents.Uncategorized_191, monitor.FormatLogMessage($"Added user to {(created ? "new" : "existing")} subscription group '{subscriptionGroup.GroupId}'"));

						// Only the caller that created the group wires and subscribes it; joining
						// an existing group does not subscribe it again here.
						if(created)
						{
							InitSubscriptionGroup(subscriptionGroup);
							SubscribeToSubscriptionGroup(subscriptionGroup);
						}
					}

					return true;
				}
				else
				{
					Log.Error(UncategorizedLogEvents.Uncategorized_549, monitor.FormatLogMessage("Was unable to obtain grouping information. Will be added to error queue."));
					MoveToErrorQueue(monitor, new MailboxNotFoundException(monitor.SmtpAddress));
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Returns the new id recorded for a moved item and removes that entry, or the given id
		/// when none is recorded; a second call with the same old id therefore returns the old id.
		/// </summary>
		internal ItemId GetPotentiallyChangedItemId(ItemId itemId)
		{
			if(!_movedItemIdMap.TryRemove(itemId, out var changedItem))
				changedItem = itemId;

			return changedItem;
		}

		private string LookupGroupingInformation(string smtpAddress)
		{
			// Addresses without grouping information from the settings provider fall into
			// StreamingSubscriptionGroup.CatchAllGroupName.
			if(!_settingProvider.TryGetGroupingInformation(smtpAddress, out var groupId))
			{
				groupId = StreamingSubscriptionGroup.CatchAllGroupName;
			}

			return groupId;
		}

		private StreamingSubscriptionGroup GetOrCreateSubscriptionGroup(string groupingInformation, out bool created)
		{

			lock(_subscriptionGroups)
			{
				created = false;
				// A newly created group is stored at once, so a concurrent caller for the same id
				// joins it; the creator still runs InitSubscriptionGroup on it.
				if(!_subscriptionGroups.TryGetValue(groupingInformation, out var subscriptionGroup))
				{
					subscriptionGroup = new StreamingSubscriptionGroup(() => _serviceFactory(null), _subscriptionInfoProvider)
					{
						GroupId = groupingInformation
					};
					_subscriptionGroups[groupingInformation] = subscriptionGroup;


					created = true;

				}

				return subscriptionGroup;
			}
		}

		internal bool TryGetUserSubscriptionGroup(CalendarMonitor monitor, out StreamingSubscriptionGroup subscriptionGroup)
		{
			// Scans every group; SingleOrDefault throws InvalidOperationException if more than one
			// group contains the account, so an account must belong to at most one group.
			subscriptionGroup = _subscriptionGroups.Values.SingleOrDefault(g => g.Contains(monitor.Account));
			return subscriptionGroup != null;
		}

		public bool IsUserSubscriptionConnected(CalendarMonitor monitor)
		{

			// Counts only as membership in a group that is not disposed; the group's
			// ConnectionStatus is not checked.
			return TryGetUserSubscriptionGroup(monitor, out var subscriptionGroup) && !subscriptionGroup.IsDisposed;
		}

		public CalendarMonitor GetMonitorFor(ExchangeAccount account)
		{
			lock(_calendarMonitors)
			{
				_calendarMonitors.TryGetValue(account, out var monitor);
				return monitor;
			}
		}

		public bool IsMonitored(ExchangeAccount account)
		{
			if(account == null) throw new ArgumentNullException(nameof(account));

			lock(_calendarMonitors)
			{
				return _calendarMonitors.ContainsKey(account);
			}
		}

		public bool IsInErrorQueue(CalendarMonitor monitor)
		{
			return _monitorErrorQueue.Contains(monitor);
		}

		/// <summary>
		/// Callers that change the map while iterating, such as StartMonitoring, call ToList on the
		/// result first.
		/// </summary>
		public IEnumerable<CalendarMonitor> GetMonitors()
		{
			lock(_calendarMonitors)
			{
				return _calendarMonitors.Values.ToReadOnly();
			}
		}

		public void ShutDown()
		{
			Log.Info(UncategorizedLogEvents.Uncategorized_844, "Stopping all calendar monitors");

			// first dispose the initialization queue, so that no more monitors are initialized...
			_monitorInitializationQueue.Dispose();

			lock(_calendarMonitors)
			{
				// then stop monitoring on each monitor...
				_calendarMonitors.Values.ToList().ForEach(m =>
				{
					m.Dispose();
				});
				
			}

			// then stop monitoring on the error queue, so that it doesn't snatch any more monitors waiting for initialization...
			_monitorErrorQueue.Dispose();

			// Reading ExchangeIdMap runs the Lazy provider if the map was never created, only so
			// that it can be disposed.
			ExchangeIdMap.Dispose();
			_diagnosticsTimer.Dispose();

			// Groups are disposed last, after the monitors, without taking the group lock.
			_subscriptionGroups.Values.ForEach(x => x.Dispose());
		}

		public void Dispose()
		{
			this.ShutDown();
		}

		/// <summary>
		/// Records an error code on the monitor's state, persists it, enqueues the monitor on the
		/// error queue and clears its initializing and ready fields. The code is the exception's
		/// type name and message, for example "System.TimeoutException: timed out", or only the
		/// ServiceError name for a ServiceResponseException.
		/// </summary>
		internal void MoveToErrorQueue(CalendarMonitor monitor, Exception error)
		{
			var errorCode = error.GetType() + ": " + error.Message;

			if(error is ServiceResponseException serviceResponseException)
			{
				errorCode = serviceResponseException.ErrorCode.ToString();
			}

			monitor.State.RecordError(errorCode);
			monitor.PersistState();

			var errorQueueEntry = _monitorErrorQueue.PrepareErrorQueueEntry(monitor, error);
			_monitorErrorQueue.Enqueue(errorQueueEntry);

			monitor._isInitializing = false;
			monitor._isReady = false;
		}

		internal void Remove(CalendarMonitor calendarMonitor)
		{
			lock(_calendarMonitors)
			{
				_calendarMonitors.Remove(calendarMonitor.Account);
			}
		}

		internal AppointmentIdMap GetIdMap()
		{
			return ExchangeIdMap;
		}

		/// <summary>
		/// Handlers receive the monitor's account as the sender. A throwing handler is logged and
		/// not rethrown to the caller, but it skips any subscribers of this multicast event that
		/// come after it.
		/// </summary>
		internal void RaiseAppointmentChangedEvent(CalendarMonitor monitor, AppointmentChangedEventArgs appointmentChangedEventArgs)
		{
			var handlers = AppointmentChanged;

			if(handlers != null)
			{
				try
				{
					handlers(monitor.Account, appointmentChangedEventArgs);
				}
				catch(Exception exception)
				{
					Log.Error(UncategorizedLogEvents.Uncategorized_550, "An AppointmentChanged event handler caused an error.", exception);
				}
			}
		}

		/// <summary>
		/// Builds a text report with a table of monitors and their group ids ("N/A" when an account
		/// is in no group), followed by one table of accounts for each subscription group.
		/// </summary>
		private string GetSummaryDiagnostics(IEnumerable<CalendarMonitor> monitors)
		{
			Func<CalendarMonitor, string> getSubscriptionGroupId = monitor => TryGetUserSubscriptionGroup(monitor, out var subscriptionGroup) ? subscriptionGroup.GroupId : "N/A";

			var result = new StringBuilder();

			result.AppendLine();
			result.AppendLine("=================================");
			result.AppendLine("   Diagnostics information");
			result.AppendLine("=================================");

			var calendarMonitorsTable = monitors.ToStringTable(
				new[] { "Account", "Group" },
				monitor => monitor.SmtpAddress,
				monitor => getSubscriptionGroupId(monitor)
			);

			result.AppendLine(" ** CALENDAR MONITORS **");
			result.AppendLine(calendarMonitorsTable);

			result.AppendLine();
			result.AppendLine(" ** SUBSCRIPTION GROUPS **");
			foreach(var subscriptionGroup in _subscriptionGroups)
			{
				var groupTable = subscriptionGroup.Value.Accounts.ToStringTable(
					new[] { "Accounts in group " + subscriptionGroup.Key },
					account => account.SmtpAddress
				);

				result.AppendLine(" ------------------------------");
				result.AppendLine(groupTable);
			}

			result.AppendLine("=================================");

			return result.ToString();
		}
	}


}
