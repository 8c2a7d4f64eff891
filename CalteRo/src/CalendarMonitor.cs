/*
 * Watches one Exchange account's calendar and turns its changes into appointment-changed events.
 * An initialization queue calls Init, which resolves the account, ensures a subscription and
 * queues a first sync; each later notification queues another. A queued sync posts a task to a
 * process-wide dataflow pipeline, reads changes since the stored sync state, maps each item to an
 * id-map entry, folds a delete and a create of one meeting into an update, publishes the batch
 * through the manager and stores the new sync state. Per-account state loads lazily from the
 * manager's repository, and failures send the monitor to the manager's error queue.
 */
using System;
using System.Globalization;
using System.Threading.Tasks.Dataflow;
using Microsoft.Exchange.WebServices.Data;
using Polly;
using Tallerel;
using ChangeType = Microsoft.Exchange.WebServices.Data.ChangeType;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ExchangeWebServicesAbstractions;
using ExchangeWebServicesAbstractions.Helpers;
using Tallerel.Processing;
using AppointmentChangeType = Microsoft.Exchange.WebServices.Data.ChangeType;
using ItemId = Microsoft.Exchange.WebServices.Data.ItemId;

namespace CalteRo
{
    public class CalendarMonitoringDiagnosticsDetails
    {
        public int AllUserCount { get; set; }
        public int ActiveUserCount { get; set; }
        public int PendingUserCount { get; set; }
        public int InitializingUserCount { get; set; }
        public int ErrorUserCount { get; set; }
        public int InactiveUserCount { get; set; }
        public int IgnoredUserCount { get; set; }

    }

    /// <summary>
    /// Per-account state kept in the manager's repository: subscription details, the current error
    /// and the last sync state. A null sync state means the calendar has not been synchronized yet.
    /// </summary>
    public class CalendarMonitorState
    {
        public ExchangeAccount Account { get; }

        /// <summary>
        /// Uses the primary address once the account is resolved, and the configured address until
        /// then.
        /// </summary>
        public string SmtpAddress => Account.IsResolved ? Account.PrimarySmtpAddress : Account.SmtpAddress;

        public string SubscriptionGroup { get; set; }
        public string SubscriptionId { get; set; }

        public ErrorState Error { get; set; }
        
        public CalendarSyncState CalendarSyncState { get; set; }

        /// <summary>
        /// A field rather than a property, so that OnItemsChanged can change it atomically through
        /// Interlocked.
        /// </summary>
        internal int _pendingNotifications;
        public int PendingNotifications => _pendingNotifications;
        
        public CalendarMonitorState(ExchangeAccount account)
        {
            if (account == null)
            {
                throw new ArgumentNullException(nameof(account));

            }

            Account = account;
        }

        /// <summary>
        /// Reuses an existing ErrorState, so InErrorSince stays at the first error while Reason
        /// shows the latest; ClearErrors resets both.
        /// </summary>
        public void RecordError(string error)
        {
            if (Error == null)
            {
                Error = new ErrorState();
            }

            Error.Reason = error;
        }

        public void ClearErrors()
        {
            Error = null;
        }
    }

    public class ErrorState
    {
        public DateTime InErrorSince { get; set; }
        public string Reason { get; set; }

        public ErrorState()
        {
            InErrorSince = SystemTime.UtcNow();
        }

        public override string ToString()
        {
            return Reason + Environment.NewLine + " (First error recorded at: " + InErrorSince.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture) + ")";
        }
    }

    public class CalendarSyncState
    {
        public string State { get; set; }
        public DateTime RecordedAt { get; set; }
        public DateTime LastActivityRecordedAt { get; set; }

        /// <summary>
        /// RecordedAt is always the current time, while the caller chooses the activity timestamp.
        /// </summary>
        public static CalendarSyncState Record(string syncState, DateTime lastCalendarActivityRecordedAt)
        {
            
            return new CalendarSyncState
            {
                State = syncState,
                LastActivityRecordedAt = lastCalendarActivityRecordedAt,
                RecordedAt = SystemTime.UtcNow()
            };
        }

        /// <summary>
        /// Converts a null state to null, so a missing sync state can be passed straight to the
        /// change scanner.
        /// </summary>
        public static implicit operator string(CalendarSyncState syncState)
        {
            return syncState?.State;
        }

        public override string ToString()
        {
            return State + Environment.NewLine + " (Recorded at: " + RecordedAt.ToString("yyyy-MM-dd HH:mm:ss") + ")";
        }
    }

	public class CalendarMonitor : IDisposable
	{
		public ExchangeAccount Account => _account;

		public string SmtpAddress => _account.IsResolved ? _account.PrimarySmtpAddress : _account.SmtpAddress;

		public CalendarMonitorState State => _state.Value;

		public bool IsReady => _isReady;

		public bool IsInitializing => _isInitializing;

		/// <summary>
		/// Pending means waiting for initialization: not initializing, not ready and not held in
		/// the manager's error queue.
		/// </summary>
		public bool IsPendingInitialization => !IsInitializing && !IsReady && !_manager.IsInErrorQueue(this);

		public bool IsDisposed => _isDisposed;

		public DateTime? InitializationStartedAt => _initializationStartedAt;

		public int PendingNotifications => State.PendingNotifications;

		/// <summary>
		/// Idle needs readiness and no publishes still outstanding from the current batch.
		/// </summary>
		public bool IsIdle => IsReady && PendingNotifications == 0;

		/// <summary>
		/// Read from the repository on every access, so a suspension applies to the next sync
		/// request without restarting the monitor.
		/// </summary>
		public bool IsEventSynchronizationSuspended => _manager.CalendarMonitorStateRepository.IsSuspended(_account);

		public DateTime InitialSyncCutOff { get; set; }

		private readonly CalendarMonitorManager _manager;

		/// <summary>
		/// Runs this monitor's sync actions. Work still queued at disposal is discarded, and the
		/// queue's failure event moves the monitor to the error queue.
		/// </summary>
		private readonly ActionQueue _calendarSynchronizationQueue = new ActionQueue {Capacity = 1, DiscardRemainingOnDispose = true};

		private readonly ExchangeAccount _account;

		private readonly Lazy<CalendarMonitorState> _state;

		private readonly ChangeSynchronizer _synchronizer;

		/// <summary>
		/// Serializes sync requests, resynchronization and edits of the persisted state for this
		/// monitor.
		/// </summary>
		private readonly object _syncLock;

		private readonly EwsLogger _ewsLogger;

		internal bool _isInitializing;

		internal bool _isReady;

		private bool _isDisposed;

		private DateTime? _initializationStartedAt;

		internal readonly CalendarEventPublisher EventPublisher = new CalendarEventPublisher();

		protected internal CalendarMonitor(CalendarMonitorManager manager, ExchangeAccount account)
		{
			if (manager == null)
				throw new ArgumentNullException(nameof(manager));
			if (account == null)
				throw new ArgumentNullException(nameof(account));
			_manager = manager;
			_account = account;

			// The state is looked up on first use. An account the repository does not know gets
			// fresh state with no sync state, so its first sync is an initial one.
			_state = new System.Lazy<CalendarMonitorState>(() => manager.CalendarMonitorStateRepository.FindBy(account) ?? new CalendarMonitorState(account));
			_ewsLogger = new EwsLogger(this);
			_synchronizer = new ChangeSynchronizer(this);
			_syncLock = new object();
			// Every change notification queues a sync rather than acting on the notification's
			// contents.
			EventPublisher.CalendarItemsChanged += (sender, args) =>
			{
				Log.Info(UncategorizedLogEvents.Uncategorized_153, FormatLogMessage("Received notification. Requesting update."));
				SyncCalendarChanges();
			};
			_calendarSynchronizationQueue.ProcessingFailed += (sender, args) =>
			{
				Log.Error(UncategorizedLogEvents.Uncategorized_539, FormatLogMessage("Synchronization of calendar changes failed."), args.Exception);
				MoveToErrorQueue(args.Exception);
			};
		}

		internal void StartMonitoring(CalendarMonitorInitializationQueue initializationQueue)
		{
			// Returns without queueing once initialization has started or finished.
			if (_isInitializing || _isReady)
				return;
			initializationQueue.Enqueue(this);
		}

		internal void Init()
		{
			Log.Info(UncategorizedLogEvents.Uncategorized_154, FormatLogMessage("Initializing calendar monitor..."));
			// The flag goes up before account resolution and stays up until the first queued sync
			// succeeds or the monitor is disposed, even when resolution fails and the monitor goes
			// to the error queue.
			_initializationStartedAt = SystemTime.UtcNow();
			_isInitializing = true;
			if (!_manager.UserSettingsProvider.Resolve(Account))
			{
				// An account that Exchange reports as invalid is dropped by disposing the monitor;
				// any other resolution failure is handed to the error queue.
				if (Account.Status == ExchangeAccountResolutionStatus.InvalidAccount)
				{
					Log.Info(UncategorizedLogEvents.Uncategorized_155, FormatLogMessage("Skipped monitoring of this account, as it cannot be found in Exchange"));
					Dispose();
				}
				else
				{
					MoveToErrorQueue(new ExchangeAccountResolutionException(Account));
				}

				return;
			}

			if (!Account.SmtpAddress.Equals(Account.PrimarySmtpAddress, StringComparison.OrdinalIgnoreCase))
				Log.Info(UncategorizedLogEvents.Uncategorized_156, FormatLogMessage("The account's SmtpAddress does not match it's PrimarySmtpAddress: " + Account.PrimarySmtpAddress));
			// A sync is queued only when the manager confirms a subscription.
			if (_manager.EnsureIsSubscribed(this))
				SyncCalendarChanges();
		}

		internal void Resynchronize()
		{
			lock (_syncLock)
			{
				// Clearing the sync state makes the next sync an initial one that rereads the
				// calendar; it is saved first, so the stored state no longer holds the old token.
				State.CalendarSyncState = null;
				_manager.CalendarMonitorStateRepository.Save(State);
				SyncCalendarChanges();
			}
		}

		private void SyncCalendarChanges()
		{
			lock (_syncLock)
			{
				// While suspended, requests are dropped rather than deferred, so nothing catches
				// up until a new request arrives after the suspension ends.
				if (IsEventSynchronizationSuspended)
				{
					Log.Info(UncategorizedLogEvents.Uncategorized_157, "Request for synchronization of calendar changes has been ignored, since it has been suspended");
					return;
				}

				_calendarSynchronizationQueue.Enqueue(() =>
				{
					// SyncChanges blocks until the pipeline finishes this monitor's task and
					// rethrows its failure, which skips the ready transition below.
					_synchronizer.SyncChanges();
					// A monitor whose initial sync has succeeded is ready.
					if (_isInitializing)
					{
						_isInitializing = false;
						_isReady = true;
						State.ClearErrors();
						PersistState();
					}
				});
			}
		}

		public string FormatLogMessage(string message)
		{
			// Initializing takes priority over ready, and ready over stopped; a pending monitor
			// gets no label.
			var stateLabel = IsInitializing ? "INITIALIZING|" : IsReady ? "RUNNING|" : IsDisposed ? "STOPPED|" : "";
			return Account.FormatLogMessage(stateLabel, message);
		}

		public void Dispose()
		{
			// Repeated calls return at once. The first call clears both flags, unregisters from
			// the manager and then disposes the queue, which drops any queued syncs.
			if (_isDisposed)
				return;
			_isDisposed = true;
			_isInitializing = false;
			_isReady = false;
			_manager.Remove(this);
			_calendarSynchronizationQueue.Dispose();
			Log.Info(UncategorizedLogEvents.Uncategorized_160, FormatLogMessage("Stopped monitoring the calendar of " + Account.SmtpAddress));
		}

		internal void OnItemsChanged(ItemChangeResult result)
		{
			// Read before UpdateSyncState records the new state, so it still tells whether this
			// batch came from an initial sync.
			var isInitialSync = (State.CalendarSyncState == null);
			var orderedChanges = from change in result.Changes.ReverseIf(!isInitialSync)
				select change;
			var publishableChanges = ConvertToPublishableChanges(orderedChanges).ToList();
			var logMessage = FormatLogMessage("Found " + result.Changes.Count + " changes since previous sync, of which " + publishableChanges.Count + " are publishable.");
			if (IsInitializing)
			{
				Log.Info(UncategorizedLogEvents.Uncategorized_161, logMessage);
			}
			else
			{
				Log.Info(UncategorizedLogEvents.Uncategorized_162, logMessage);
			}

			var changeSetId = Guid.NewGuid().ToString();
			// The whole batch counts as pending up front and is counted down after each publish,
			// so PendingNotifications shows how much of this batch is left. Example: 3 changes
			// raise it by 3, and publishing then steps it to 2, 1 and 0.
			Interlocked.Add(ref State._pendingNotifications, publishableChanges.Count);
			for (var i = 0; i < publishableChanges.Count; i++)
			{
				var publishableChange = publishableChanges[i];
				// Every change in the batch shares one new change-set id and gets a 1-based
				// position, e.g. 1/3, 2/3 and 3/3.
				publishableChange.ChangeSetId = changeSetId;
				publishableChange.ChangeSetSize = publishableChanges.Count;
				publishableChange.ChangeSequenceNumber = i + 1;
				PublishChange(publishableChange);
				Interlocked.Decrement(ref State._pendingNotifications);
			}
		}

		private IEnumerable<PublishableChange> ConvertToPublishableChanges(IEnumerable<ItemChangeBase> changes)
		{
			var mappedChanges = new List<PublishableChange>();
			// Changes without a usable id entry are dropped here and never published.
			foreach (var change in changes)
			{
				if (TryGetAppointmentIdMapEntryFor(change, out var idEntry))
					mappedChanges.Add(new PublishableChange(idEntry, change));
			}

			// Groups by the clean global object id string. A group of exactly two is checked again
			// with Equals on the full id before pairing; groups of one, or of three or more, pass
			// through unchanged.
			var problemPairs = from change in mappedChanges
				group change by change.IdEntry.CleanGlobalObjectId.Id;

			var omitChanges = new List<PublishableChange>();
			foreach (var changeGroup in problemPairs)
			{
				if (changeGroup.Count() != 2)
					continue;
				var a = changeGroup.First();
				var b = changeGroup.Skip(1).First();
				if (!a.IdEntry.CleanGlobalObjectId.Equals(b.IdEntry.CleanGlobalObjectId))
					continue;
				PublishableChange deleteEvent = null;
				PublishableChange createEvent = null;
				// Condenses a delete + create event of the same meeting that happens in the same changeset to only send a single update event instead.
				if (a.ChangeType == AppointmentChangeType.Delete && b.ChangeType == AppointmentChangeType.Create)
				{
					deleteEvent = a;
					createEvent = b;
				}
				else if (a.ChangeType == AppointmentChangeType.Create && b.ChangeType == AppointmentChangeType.Delete)
				{
					deleteEvent = b;
					createEvent = a;
				}

				if (createEvent == null || deleteEvent == null)
					continue;
				Log.Info(UncategorizedLogEvents.Uncategorized_163, FormatLogMessage("A Delete-event followed by a Create-event referring to the same meeting in the same changeset was detected. Synthesizing to only publish a single Update-event (CleanGlobalObjectId: " + createEvent.IdEntry.CleanGlobalObjectId + ". ItemId of Delete-event: " + deleteEvent.ItemId.UniqueId + ". ItemId of Create-event: " + createEvent.ItemId.UniqueId + ".)"));
				// Example: deleting item A and creating item B for the same meeting yields one
				// Update for B, and A's delete is omitted.
				createEvent.ChangeType = AppointmentChangeType.Update;
				omitChanges.Add(deleteEvent);
			}

			// Except compares these objects by reference, since PublishableChange has no equality
			// override, and keeps the remaining changes in their original order.
			return mappedChanges.Except(omitChanges);
		}

		private bool TryGetAppointmentIdMapEntryFor(ItemChangeBase itemChange, out ExchangeAppointmentIdMapEntry idEntry)
		{
			idEntry = null;
			var appointment = itemChange.Item as AppointmentBase;
			// Non-appointment items are skipped, except deletes, which are resolved through the id
			// map instead.
			if (appointment == null && itemChange.ChangeType != AppointmentChangeType.Delete)
				return false;

			var idMap = _manager.GetIdMap();
			// The id map is locked for the whole read-then-write, so this change's lookup and
			// update do not interleave with other work that locks the same map instance.
			lock (idMap)
			{
				if (appointment != null)
				{
					var cleanGlobalObjectId = appointment.GetCleanGlobalObjectId();
					DateTime? originalOccurrenceStartTime;
					// When the original occurrence start cannot be read, the appointment's start
					// converted to UTC is used, so the entry still gets a start time.
					try	{	originalOccurrenceStartTime = appointment.GetOriginalOccurrenceStartUtc(true); }
					catch (InvalidOperationException ex)
					{
						Log.Error(UncategorizedLogEvents.Uncategorized_540, $"Was unavailable to retrieve original occurence start for recurrence exception with CleanGlobalObjectId: {cleanGlobalObjectId ?? "N/A"}. Will use Appointment.Start as fallback.",ex);
						originalOccurrenceStartTime = appointment.Start.ToUniversalTime();
					}
					var globalId = new CleanGlobalObjectId {Id = cleanGlobalObjectId, OriginalOccurrenceStartTime = originalOccurrenceStartTime};
					// Without a clean global object id no entry is made, and the change is
					// dropped.
					if (globalId.Id == null)
					{
						Log.Info(UncategorizedLogEvents.Uncategorized_164, FormatLogMessage("Was unable to retrieve CleanGlobalObjectId for appointment with EwsId: " + appointment.Id.UniqueId));
					}
					else
					{
						idEntry = new ExchangeAppointmentIdMapEntry
						{
							EwsId = appointment.Id.UniqueId,
							CleanGlobalObjectId = globalId,
							MailboxSmtpAddress = SmtpAddress,
							IsDeleted = false
						};
					}
				}
				else
				{
					// The item id that the manager reports for this change is used only if the map
					// lookup fails: when it differs from the change's id, it is bound to read the
					// deleted appointment's clean id.
					var itemId = _manager.GetPotentiallyChangedItemId(itemChange.ItemId);
					if (idMap.TryGetByEwsId(itemChange.ItemId.UniqueId, out idEntry))
					{
						// An entry already in the map is marked deleted and is written back below.
						idEntry.IsDeleted = true;
					}
					else
					{
						Log.Info(UncategorizedLogEvents.Uncategorized_165, FormatLogMessage("Was unable to lookup CleanGlobalObjectId of deleted appointment with EwsId: " + itemChange.ItemId.UniqueId));
						if (!itemChange.ItemId.Equals(itemId))
						{
							Log.Info(UncategorizedLogEvents.Uncategorized_166, FormatLogMessage("Attempting to locate the deleted appointment in the Deleted Items folder..."));
							try
							{
								var deletedAppointment = AppointmentBase.Bind(_manager.ServiceFactory(Account), itemId, AppointmentProperties.DefaultProperties);
								var cleanGlobalObjectId = new CleanGlobalObjectId {Id = deletedAppointment.GetCleanGlobalObjectId(), OriginalOccurrenceStartTime = deletedAppointment.GetOriginalOccurrenceStartUtc(true)};
								Log.Info(UncategorizedLogEvents.Uncategorized_167, FormatLogMessage("Successfully located the deleted appointment with EwsId: " + itemChange.ItemId.UniqueId + " in the Deleted Items folder and will extract its CleanGlobalObjectId."));
								idEntry = new ExchangeAppointmentIdMapEntry
								{
									EwsId = itemChange.ItemId.UniqueId,
									CleanGlobalObjectId = cleanGlobalObjectId,
									MailboxSmtpAddress = SmtpAddress,
									IsDeleted = true
								};
							}
							catch (Exception ex)
							{
								// A failed bind leaves idEntry null, so the delete is dropped
								// after this log entry.
								Log.Error(UncategorizedLogEvents.Uncategorized_541, FormatLogMessage($"An error occurred while attempting to located deleted appointment with EwsId: {itemChange.ItemId.UniqueId} in the Deleted Items folder"),ex);
							}
						}
					}
				}

				if (idEntry != null)
				{
					// New and updated entries are stored under the change's EWS id, so a later
					// delete of the same item can be resolved from the map.
					idMap[itemChange.ItemId.UniqueId] = idEntry;
				}
			}

			return idEntry != null;
		}

		private void PublishChange(PublishableChange itemChange)
		{
			_manager.RaiseAppointmentChangedEvent(this, new AppointmentChangedEventArgs
			{
				ChangeSetId = itemChange.ChangeSetId,
				ChangeSetSize = itemChange.ChangeSetSize,
				ChangeSequenceNumber = itemChange.ChangeSequenceNumber,
				CalendarOwnerSmtpAddress = SmtpAddress,
				Id = itemChange.ItemId,
				CleanGlobalObjectId = itemChange.IdEntry.CleanGlobalObjectId,
				ChangeType = itemChange.ChangeType,
				Appointment = itemChange.Appointment
			});
		}

		internal void PersistState()
		{
			if (!Account.IsResolved)
			{
				Log.Info(UncategorizedLogEvents.Uncategorized_168, FormatLogMessage("Skipped persistence of CalendarMonitor state, as the account hasn't been resolved yet."));
				return;
			}

			string subscriptionGroupId = null;
			// The subscription group is looked up before the lock is taken, and it overwrites the
			// stored group only when one is found.
			if (_manager.TryGetUserSubscriptionGroup(this, out var subscriptionGroup))
			{
				subscriptionGroupId = subscriptionGroup.GroupId;
			}

			lock (_syncLock)
			{
				if (subscriptionGroupId != null)
					State.SubscriptionGroup = subscriptionGroupId;
				try
				{
					// A save failure is logged and swallowed, so it does not fail the caller, such
					// as a completed sync.
					_manager.CalendarMonitorStateRepository.Save(State);
				}
				catch (Exception ex)
				{
					Log.Error(UncategorizedLogEvents.Uncategorized_542, FormatLogMessage($"Was unable to persist user."),ex);
				}
			}
		}

		internal ExchangeBaseService CreateService()
		{
			return _manager.ServiceFactory(Account);
		}

		private void MoveToErrorQueue(Exception error)
		{
			_manager.MoveToErrorQueue(this, error);
		}

		private class ChangeSynchronizer
		{
			public ChangeSynchronizer(CalendarMonitor monitor)
			{
				_monitor = monitor;
			}

			private bool IsInitialSync => _monitor.State.CalendarSyncState == null;

			/// <summary>
			/// Posts a task to the shared pipeline and blocks the caller until it completes; the
			/// AggregateException is unwrapped so that the caller sees the task's own exception.
			/// </summary>
			public void SyncChanges()
			{
				var task = new ChangeSyncTask(this);
				var completion = task.ToTask();
				SyncPipeline.Post(task);
				try
				{
					completion.Wait();
				}
				catch (AggregateException ex)
				{
					throw ex.InnerException;
				}
			}

			private void SyncChangesOperation()
			{
				var sw = Stopwatch.StartNew();
				// Decided before the sync runs, because UpdateSyncState at the end records a state
				// and turns later checks false.
				var isInitialSync = _monitor.State.CalendarSyncState == null;
				var logMessage = _monitor.FormatLogMessage("Performing " + (isInitialSync ? "initial " : "") + "synchronization of the user's calendar...");
				if (isInitialSync || _monitor.IsInitializing)
				{
					Log.Info(UncategorizedLogEvents.Uncategorized_148, logMessage);
				}
				else
				{
					Log.Info(UncategorizedLogEvents.Uncategorized_149, logMessage);
				}

				var syncResult = PerformSync();
				if (isInitialSync)
				{
					Log.Info(UncategorizedLogEvents.Uncategorized_150, _monitor.FormatLogMessage("Initial synchronization of calendar completed in " + sw.ElapsedMilliseconds + " ms."));
				}

				UpdateSyncState(syncResult);
			}

			private ItemChangeResult PerformSync()
			{
				var smtpAddress = _monitor.SmtpAddress;
				// Reads changes since the stored state, passing the monitor's InitialSyncCutOff,
				// and publishes them before the result is returned for recording.
				var result = new CalendarChangeScanner(_monitor.CreateService(), smtpAddress, AppointmentProperties.ExtendedProperties, _monitor.InitialSyncCutOff) {Logger = _monitor._ewsLogger}.GetItemChanges((string) _monitor.State.CalendarSyncState);
				try
				{
					_monitor.OnItemsChanged(result);
				}
				catch (Exception ex)
				{
					Log.Error(UncategorizedLogEvents.Uncategorized_538, _monitor.FormatLogMessage("Error occurred while publishing item changes."), ex);
					// The sync fails and its state is not recorded, so the changes are read again
					// when the monitor is retried from the error queue.
					throw;
				}

				return result;
			}

			private void UpdateSyncState(ItemChangeResult syncResult)
			{
				var newSyncState = syncResult.SyncState;
				var currentSyncState = _monitor.State.CalendarSyncState;
				// A missing state is compared and logged as an empty string.
				var previousSyncState = currentSyncState != null ? (string) currentSyncState : string.Empty;
				if (previousSyncState != newSyncState)
				{
					var message = _monitor.FormatLogMessage($"Updating stored sync state: (old:[{previousSyncState}], new:[{newSyncState}])");
					if (_monitor.IsInitializing)
					{
						Log.Info(UncategorizedLogEvents.Uncategorized_151, message);
					}
					else
					{
						Log.Info(UncategorizedLogEvents.Uncategorized_152, message);
					}
				}

				var validatedAt = SystemTime.UtcNow();
				var previousState = _monitor.State.CalendarSyncState;
				// The activity timestamp moves only when changes arrive. Example: with previous
				// activity at 09:00, a sync at 10:00 with 0 changes keeps 09:00, one with 2
				// changes sets 10:00, and a state with no previous timestamp also gets 10:00.
				if (previousState != null && previousState.LastActivityRecordedAt != default(DateTime) && syncResult.Changes.Count == 0)
				{
					validatedAt = previousState.LastActivityRecordedAt;
				}

				_monitor.State.CalendarSyncState = CalendarSyncState.Record(newSyncState, validatedAt);
				_monitor.PersistState();
			}

			/// <summary>
			/// Shared by every monitor in the process; initial and incremental syncs are routed to
			/// separate blocks.
			/// </summary>
			private static readonly BufferBlock<ChangeSyncTask> SyncPipeline;

			static ChangeSynchronizer()
			{
				SyncPipeline = new BufferBlock<ChangeSyncTask>();
				// Initial syncs run one at a time across all monitors. The incremental block uses
				// the dataflow default, which is also one at a time, so the two kinds run
				// alongside each other but not concurrently within a kind.
				var initialSyncBlock = new ActionBlock<ChangeSyncTask>(task =>
				{
					Log.Info(UncategorizedLogEvents.Uncategorized_840, "Performing initial synchronization in initialSyncBlock: " + task.SmtpAddress);
					task.PerformTask();
				}, new ExecutionDataflowBlockOptions {MaxDegreeOfParallelism = 1});
				var normalSyncBlock = new ActionBlock<ChangeSyncTask>(task =>
				{
					Log.Info(UncategorizedLogEvents.Uncategorized_841, "Performing normal synchronization in normalSyncBlock: " + task.SmtpAddress);
					task.PerformTask();
				});
				// Each task goes to the first linked block whose predicate holds; the two
				// predicates are complementary and are evaluated when the task is offered.
				SyncPipeline.LinkTo(initialSyncBlock, task => task.IsInitialSync);
				SyncPipeline.LinkTo(normalSyncBlock, task => !task.IsInitialSync);
			}

			private readonly CalendarMonitor _monitor;

			/// <summary>
			/// One queued sync request: it runs the synchronizer on a pipeline block and reports
			/// the outcome through the completion source that SyncChanges waits on.
			/// </summary>
			private class ChangeSyncTask
			{
				public ChangeSyncTask(ChangeSynchronizer synchronizer)
				{
					_synchronizer = synchronizer;
					_completionSource = new TaskCompletionSource<bool>();
				}

				public bool IsInitialSync => _synchronizer.IsInitialSync;

				public string SmtpAddress => _synchronizer._monitor.SmtpAddress;

				public Task ToTask()
				{
					return _completionSource.Task;
				}

				public void PerformTask()
				{
					try
					{
						// Captured before the first run, because that run records a sync state;
						// the second run is therefore incremental.
						var performOneAdditionalSync = IsInitialSync;
						_synchronizer.SyncChangesOperation();
						if (performOneAdditionalSync)
							_synchronizer.SyncChangesOperation(); // Performing it a second time in order to capture changes that occurred during first synchronization
						_completionSource.SetResult(true);
					}
					catch (Exception ex)
					{
						// Any failure completes the task with that exception instead of escaping
						// into the dataflow block, where it would fault the shared block for all
						// monitors.
						_completionSource.SetException(ex);
					}
				}

				private readonly ChangeSynchronizer _synchronizer;
				private readonly TaskCompletionSource<bool> _completionSource;
			}
		}

		/// <summary>
		/// Routes EWS client log calls into the application log with this monitor's state label,
		/// logging only the source's type; debug messages are written at Info level.
		/// </summary>
		private class EwsLogger : ILogger
		{
			public EwsLogger(CalendarMonitor monitor)
			{
				_monitor = monitor;
			}

			private readonly CalendarMonitor _monitor;

			public bool LogServiceUrl => false;

			public void Debug(object source, string message)
			{
				Log.Info(UncategorizedLogEvents.Uncategorized_893, _monitor.FormatLogMessage(message), new {Source = source.GetType()});
			}

			public void Error(object source, string message)
			{
				Log.Error(UncategorizedLogEvents.Uncategorized_894, _monitor.FormatLogMessage(message), new {Source = source.GetType()});
			}

			public void Error(object source, string message, Exception ex)
			{
				Log.Error(UncategorizedLogEvents.Uncategorized_895, _monitor.FormatLogMessage(message), new {Source = source.GetType()}, ex);
			}
		}

		/// <summary>
		/// One publishable change, checked on construction: both ids present and matching, and an
		/// appointment present unless the change is a delete. The change-set fields are filled in
		/// just before publishing, and ChangeType can be rewritten when a delete and a create are
		/// merged.
		/// </summary>
		private class PublishableChange
		{
			public string ChangeSetId { get; internal set; }

			public int ChangeSetSize { get; internal set; }

			public int ChangeSequenceNumber { get; internal set; }

			public ExchangeAppointmentIdMapEntry IdEntry { get; }

			public ItemId ItemId { get; }

			public AppointmentChangeType ChangeType { get; internal set; }

			public AppointmentBase Appointment { get; }

			public PublishableChange(ExchangeAppointmentIdMapEntry idEntry, ItemChangeBase change) : this(idEntry, change.ItemId, change.ChangeType, change.Item as AppointmentBase)
			{
			}


			public PublishableChange(ExchangeAppointmentIdMapEntry idEntry, ItemId itemId, AppointmentChangeType changeType, AppointmentBase appointment = null)
			{
				if (idEntry == null)
					throw new ArgumentNullException(nameof(idEntry));
				if (itemId == null)
					throw new ArgumentNullException(nameof(itemId));
				if (idEntry.EwsId != itemId.UniqueId)
					throw new ArgumentOutOfRangeException(nameof(itemId), "Id doesn't match idEntry.EwsId");
				if (appointment == null && changeType != AppointmentChangeType.Delete)
					throw new ArgumentNullException(nameof(appointment), "Cannot be null when changeType is ChangeType." + changeType + ". ");
				IdEntry = idEntry;
				ItemId = itemId;
				ChangeType = changeType;
				Appointment = appointment;
			}
		}
	}

	public class CalendarMonitoringOptions
	{
		public DateTime InitialSyncCutOff { get; set; }
	}
}
