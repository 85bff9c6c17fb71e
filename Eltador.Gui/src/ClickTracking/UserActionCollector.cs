/*
 * Collects user actions raised by many static and injected event sources, batches them on a worker
 * thread, and uploads them as JSON reports on a second thread. A gzip-compressed XML copy of the
 * actions waiting for upload is kept on disk. EnqueueAction adds to a concurrent bag and wakes
 * ProcessQueueLoop on every 50th action, or when the instance starts or stops. That loop moves up
 * to 50 timestamp-sorted actions into an UploadJob, rewrites the session log with every queued
 * job, and signals UploadLoop, which uploads each job before dequeuing it. A third thread, started
 * only if the log directory already exists, replays and deletes logs left by earlier sessions.
 * Turning off personalized usage data disposes the collector and deletes the logs.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Threading;
using System.Threading.Tasks;
using Eltador.Account.Authentication;
using Eltador.Assets.Placement;
using Eltador.ClickTracking;
using Eltador.ClickTracking.Client;
using Eltador.Commands;
using Eltador.Core.Gui.ClickTracking;
using Eltador.EltadorSettings;
using static Eltador.EltadorSettings.Setting;
using Eltador.FileSystem;
using Eltador.Gui.Collaboration;
using Eltador.Gui.Renderer.Input;
using Eltador.License;
using Eltador.Renderer;
using Eltador.RendererApi;
using Eltador.RendererAssetLibrary;
using Eltador.UserAccounts;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Eltador.Gui.ClickTracking
{
    public sealed class UserActionCollector : IDisposable
    {
        /// <summary>
        /// Backlog size that wakes ProcessQueueLoop, and the most actions put into one job or one
        /// replayed report.
        /// </summary>
        private const int ActionBatchSize = 50;
        /// <summary>
        /// Window in which repeated changes of the same setting replace each other instead of each
        /// being enqueued.
        /// </summary>
        private static readonly TimeSpan SettingChangeThrottleInterval = TimeSpan.FromSeconds(0.5);

        /// <summary>
        /// Reads and writes session logs as UserAction arrays; every derived action type must be
        /// listed among the known types to be written or read.
        /// </summary>
        internal static readonly DataContractSerializer UserActionSerializer =
            new DataContractSerializer(typeof(UserAction[]),
                new[]
                {
                    typeof(ClickUserAction),
                    typeof(WindowUserAction),
                    typeof(SettingChangedUserAction),
                    typeof(HotkeyUserAction),
                    typeof(CommandExecutedUserAction),
                    typeof(StartupUserAction),
                    typeof(SingleRenderingExportUserAction),
                    typeof(BatchRenderingExportUserAction),
                    typeof(PanoramaExportUserAction),
                    typeof(VideoExportUserAction),
                    typeof(ExeStandaloneExportUserAction),
                    typeof(WebStandaloneExportUserAction),
                    typeof(AssetPlacementUserAction),
                    typeof(MaterialLibraryImportUserAction),
                    typeof(InputDeviceChangeUserAction),
                    typeof(AccountUserAction),
                    typeof(EnterCollaborationModeCommandExecutedUserAction),
                    typeof(CollaborationSourceChangedUserAction),
                    typeof(CollaborationIssueCreatedUserAction)
                });

        /// <summary>
        /// Per-user folder holding one "&lt;sessionId&gt;.xml.gzip" log per session.
        /// </summary>
        private static readonly string UnsentEventsDirectory = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Eltador",
            "UserActionLogs");

        /// <summary>
        /// Enums are written as names, and dates are converted to local time with an offset suffix.
        /// </summary>
        private static readonly JsonSerializerSettings UserReportSerializerSettings =
            new JsonSerializerSettings
            {
                Converters = new List<JsonConverter> { new StringEnumConverter() },
                DateTimeZoneHandling = DateTimeZoneHandling.Local,
                DateFormatString = "yyyy-MM-dd HH:mm:ss.ff K"
            };

        /// <summary>
        /// One batch handed from ProcessQueueLoop to UploadLoop; ToArray snapshots the actions so
        /// later changes to the source do not alter the job.
        /// </summary>
        private struct UploadJob
        {
            public IReadOnlyList<UserAction> Actions { get; }

            public UploadJob(IEnumerable<UserAction> actions)
            {
                Actions = actions.ToArray();
            }
        }

        /// <summary>
        /// Unordered bag, which is why GatherActions sorts each batch by timestamp.
        /// </summary>
        private readonly ConcurrentBag<UserAction> _queue;
        private readonly AutoResetEvent _queueWait;
        private readonly Thread _processQueueThread;
        private readonly Thread _uploadThread;
        private readonly CancellationTokenSource _uploadCancellationTokenSource;
        private readonly Thread _uploadPreviousSessionsThread;
        /// <summary>
        /// FIFO of batches; the head is removed only after its upload finished, so unsent jobs are
        /// still included when the log is rewritten.
        /// </summary>
        private readonly ConcurrentQueue<UploadJob> _uploadJobs;
        private readonly AutoResetEvent _uploadWait;
        private readonly IFileSystemProvider _fileSystemProvider;
        private readonly IClickTrackingClient _clickTrackingClient;
        private readonly ISettingsDataProvider _settingsProvider;
        private readonly IRendererActiveDocumentObserver _rendererActiveDocumentObserver;
        private readonly IProjectSettings _projectSettings;
        private readonly AssetPlacementController _assetPlacementController;
        private readonly RendererAssetInteractionController _rendererAssetInteractionController;
        private readonly StartupActionCreator _startupActionReporter;
        private readonly IChaosAuthenticationManager _authenticationManager;
        private readonly ILogger _logger;
        private readonly InputDeviceHandler _inputDeviceHandler;
        /// <summary>
        /// Tick count at construction; it doubles as the log file name.
        /// </summary>
        private readonly long _sessionId;
        private readonly IReadOnlyList<byte> _fingerprint;
        private readonly string _currentSessionLogPath;
        /// <summary>
        /// Incremented by EnqueueAction on any thread and by ProcessQueueLoop only; their
        /// difference is the backlog not yet batched.
        /// </summary>
        private int _actionsRegistered;
        private int _actionsProcessed;
        private bool _disposed;
        /// <summary>
        /// Latest throttled setting change, held back until the next EnqueueAction swaps it out and
        /// enqueues it.
        /// </summary>
        private SettingChangedUserAction _pendingSettingChange;

        public UserActionCollector
        (
            IFingerprintProvider fingerprintProvider,
            IFileSystemProvider fileSystemProvider,
            IEltadorInstance eltadorInstance,
            IClickTrackingClient clickTrackingClient,
            ISettingsDataProvider settingsProvider,
            IRendererActiveDocumentObserver rendererActiveDocumentObserver,
            IProjectSettings projectSettings,
            AssetPlacementController assetPlacementController,
            RendererAssetInteractionController rendererAssetInteractionController,
            StartupActionCreator startupActionReporter,
            InputDeviceHandler inputDeviceHandler,
            IChaosAuthenticationManager authenticationManager,
            ILogger logger
        )
        {
            // Ticks grow with time, so while digit counts match, ordering file names in
            // UploadPreviousSessionsLoop picks older sessions first.
            _sessionId = DateTime.UtcNow.Ticks;
            _uploadCancellationTokenSource = new CancellationTokenSource();
            _currentSessionLogPath = Path.Combine(UnsentEventsDirectory, $"{_sessionId}.xml.gzip");
            _fingerprint = fingerprintProvider.GetFingerprint();
            _fileSystemProvider = fileSystemProvider;
            _clickTrackingClient = clickTrackingClient;
            _settingsProvider = settingsProvider;
            _rendererActiveDocumentObserver = rendererActiveDocumentObserver;
            _projectSettings = projectSettings;
            _assetPlacementController = assetPlacementController;
            _rendererAssetInteractionController = rendererAssetInteractionController;
            _startupActionReporter = startupActionReporter;
            _authenticationManager = authenticationManager;
            _logger = logger;
            _inputDeviceHandler = inputDeviceHandler;
            _queue = new ConcurrentBag<UserAction>();
            _queueWait = new AutoResetEvent(false);
            _processQueueThread = new Thread(ProcessQueueLoop);
            _processQueueThread.Start();
            _uploadJobs = new ConcurrentQueue<UploadJob>();
            _uploadWait = new AutoResetEvent(false);
            _uploadThread = new Thread(UploadLoop);
            _uploadThread.Start();
            // Without an existing directory there are no old logs, and the thread field stays
            // null, hence the null-conditional Join in Dispose.
            if (_fileSystemProvider.DirectoryExists(UnsentEventsDirectory))
            {
                _uploadPreviousSessionsThread = new Thread(UploadPreviousSessionsLoop);
                _uploadPreviousSessionsThread.Start();
            }

            Core.Gui.ClickTracking.ClickTracking.ClickPathGenerated += ClickTracking_ClickPathGenerated;
            WindowActionReporter.WindowActionGenerated += UserActionGenerated;
            CommandObserver.CommandExecuted += CommandObserver_CommandExecuted;
            LegacyCommandObserver.LegacyCommandExecuted += LegacyCommandObserver_LegacyCommandExecuted;
            CollaborationObserver.CollaborationAction += UserActionGenerated;
            ExportObserver.ExportComplete += UserActionGenerated;
            _assetPlacementController.AssetPlaced += UserActionGenerated;
            _rendererAssetInteractionController.AssetPlaced += UserActionGenerated;
            HotkeyReporter.HotkeyHandled += UserActionGenerated;
            _settingsProvider.CurrentSettingsData.SettingChanged += SettingsProvider_SettingChanged;
            _projectSettings.SettingChanged += ProjectSettings_SettingChanged;
            MaterialLibraryImportObserver.MaterialImportComplete += UserActionGenerated;
            _inputDeviceHandler.PropertyChanged += OnInputDeviceChanged;
            // Start and stop wake ProcessQueueLoop so a partial batch is handled without waiting
            // for 50 actions.
            eltadorInstance.AddStartedWeakEventHandler(OnEltadorStartedOrStopped);
            eltadorInstance.AddStoppedWeakEventHandler(OnEltadorStartedOrStopped);

            GenerateStartupAction();
            ConfigureUserTracking();
        }

        /// <summary>
        /// Failures are only logged, so a broken startup action cannot stop construction.
        /// </summary>
        private void GenerateStartupAction()
        {
            try
            {
                var action = _startupActionReporter.CreateStartupAction();
                EnqueueAction(action);
            }
            catch (Exception ex)
            {
                _logger.LogException(ex, "Could not create StartupUserAction", LogLevel.Info);
            }
        }

        /// <summary>
        /// Account actions are tracked only if personalized data was enabled at construction;
        /// Resume records a session that is already signed in.
        /// </summary>
        private void ConfigureUserTracking()
        {
            if (_settingsProvider.CurrentSettingsData.GetValue<SendPersonalizedUsageData, bool>())
            {
                if (_authenticationManager.AuthenticationStatus == AuthenticationStatus.AUTHENTICATED)
                {
                    EnqueueAction(new AccountUserAction(AccountActionType.Resume, _authenticationManager.AccountId));
                }
                _authenticationManager.AccountAction += UserActionGenerated;
            }
        }

        private void OnInputDeviceChanged(object sender, PropertyChangedEventArgs e)
        {
            // Other property changes on the handler are ignored.
            if (e.PropertyName == nameof(InputDeviceHandler.InputDevice))
            {
                EnqueueAction(new InputDeviceChangeUserAction(_inputDeviceHandler.InputDevice));
            }
        }

        private void ClickTracking_ClickPathGenerated(object sender, string path)
        {
            EnqueueAction(new ClickUserAction(path));
        }

        private void UserActionGenerated(object sender, UserAction e)
        {
            EnqueueAction(e);
        }

        private void SettingsProvider_SettingChanged(object sender, SettingChangedEventArgs e)
        {
            // Dispose joins both worker threads, including the final log write, before the
            // directory is deleted, so no log of this session remains.
            if (e.SettingType == typeof(SendPersonalizedUsageData) && e.Value is false)
            {
                Dispose();
                _fileSystemProvider.DeleteDirectory(UnsentEventsDirectory, true);
                return;
            }
            // INFO: Skip settings changed in a currently unsaved project to avoid tons of useless messages
            // while a visual preset is loading
            if (_rendererActiveDocumentObserver.Source is null && SettingsGroups.Visual.Contains(e.SettingType))
            {
                return;
            }

            // Values of settings marked as user data are censored before they are recorded.
            var action = new SettingChangedUserAction(e.SettingType.Name,
                UserDataAttribute.CensorValueIfUserData(e.SettingType, e.Value));
            // Snapshot used as the expected value in the compare-exchange below.
            var pendingSettingChange = _pendingSettingChange;

            // With a pending change, throttle only for the same setting within 0.5 s; without one,
            // any numeric value starts a pending change. Example: a slider sends floats at 0.0 s
            // and 0.2 s, so the second replaces the first; a change at 0.7 s is enqueued directly
            // and flushes the held one.
            bool ShouldThrottle()
            {
                return pendingSettingChange is not null
                           // Mitigate spammed messages from slider value changes
                           ? e.SettingType.Name == pendingSettingChange.Setting &&
                             action.Timestamp - pendingSettingChange.Timestamp < SettingChangeThrottleInterval
                           : e.Value is float or double or int;
            }

            // Throttle or skip the action if we can shortcut that.
            if (ShouldThrottle() && Interlocked.CompareExchange(ref _pendingSettingChange, action, pendingSettingChange) == pendingSettingChange)
            {
                // In this case there is a thread in EnqueueAction that will notice the modified reference in _pendingSettingChange.
                return;
            }

            // Reached when throttling does not apply or the compare-exchange lost to another
            // thread; enqueuing also flushes any held change.
            EnqueueAction(action);
        }

        /// <summary>
        /// No throttling here; the property is looked up by name on the sender's type so its
        /// user-data attribute can decide censoring.
        /// </summary>
        private void ProjectSettings_SettingChanged(object sender, ProjectSettingChangedEventArgs e)
        {
            var property = sender.GetType().GetProperty(e.PropertyName);
            EnqueueAction(new SettingChangedUserAction(e.PropertyName, UserDataAttribute.CensorValueIfUserData(property, e.Value)));
        }

        private void CommandObserver_CommandExecuted(object sender, CommandExecutedEventArgs e)
        {
            EnqueueAction(new CommandExecutedUserAction(e.Command, e.NameOverride));
        }

        private void LegacyCommandObserver_LegacyCommandExecuted(object sender, LegacyCommandExecutedEventArgs e)
        {
            // Legacy commands carry only a name and active state, so no command object is passed.
            EnqueueAction(new CommandExecutedUserAction(null, e.CommandName, e.IsActive));
        }

        private void OnEltadorStartedOrStopped(object sender, EventArgs e)
        {
            // After Dispose the wait handle is disposed and must not be signalled.
            if (!_disposed)
            {
                _queueWait.Set();
            }
        }

        /// <summary>
        /// Adds the action, then flushes any held setting change by recursing; the inner call
        /// normally swaps out null, so recursion stops after one level. The held change is added
        /// after the newer action, and sorting in GatherActions restores time order.
        /// </summary>
        private void EnqueueAction(UserAction e)
        {
            _queue.Add(e);

            // Exchange pending setting change with null
            var pendingSettingChange = Interlocked.Exchange(ref _pendingSettingChange, null);

            // Enqueue any potential left over pending setting change either from the exchange or the EnqueueAction call.
            if (pendingSettingChange is not null)
            {
                EnqueueAction(pendingSettingChange);
            }
            // The counter also counts flushed setting changes; every 50th registration wakes the
            // processing thread.
            if (Interlocked.Increment(ref _actionsRegistered) % ActionBatchSize == 0)
            {
                _queueWait.Set();
            }
        }

        /// <summary>
        /// Runs on its own thread until disposed, then writes remaining bag and unsent jobs to the
        /// session log once more.
        /// </summary>
        private void ProcessQueueLoop()
        {
            while (!_disposed)
            {
                // With 50 or more actions waiting the loop skips the wait and drains another batch
                // at once.
                if (_actionsRegistered - _actionsProcessed < ActionBatchSize)
                {
                    _queueWait.WaitOne();
                }

                var job = new UploadJob(GatherActions());

                // Empty batches occur when woken by start/stop or Dispose with nothing queued;
                // they are dropped.
                if (job.Actions.Any())
                {
                    _uploadJobs.Enqueue(job);
                    // The new job is enqueued first, so the rewritten log covers it along with
                    // every job still awaiting upload.
                    SerializeActions(GatherAllUploadQueueActions());
                    _uploadWait.Set();
                }
            }

            // If both are empty, SerializeActions deletes the session log instead.
            SerializeActions(_queue.Concat(GatherAllUploadQueueActions()));

            List<UserAction> GatherActions()
            {
                var actions = new List<UserAction>(ActionBatchSize);

                while (actions.Count < ActionBatchSize && _queue.TryTake(out var action))
                {
                    actions.Add(action);
                }

                // Only this thread updates the processed count, so no interlocked operation is
                // used.
                _actionsProcessed += actions.Count;
                actions.Sort(UserAction.TimestampComparer);

                return actions;
            }

            IEnumerable<UserAction> GatherAllUploadQueueActions()
            {
                return _uploadJobs.SelectMany(j => j.Actions);
            }
        }

        /// <summary>
        /// Drains the job queue in order each time it is signalled, until disposed.
        /// </summary>
        private void UploadLoop()
        {
            while (!_disposed)
            {
                try
                {
                    _uploadWait.WaitOne();

                    // Peek before and dequeue after the upload, so a job interrupted by Dispose
                    // stays queued and is written to the log by the final serialization.
                    while (!_disposed && _uploadJobs.TryPeek(out var job))
                    {
                        // Blocks this dedicated thread on the async upload, which retries until
                        // success or cancellation.
                        UploadReportAsync(new UserActionReport(_fingerprint, _sessionId, job.Actions)).GetAwaiter().GetResult();
                        _uploadJobs.TryDequeue(out _);
                    }
                }
                catch (OperationCanceledException)
                {
                    // Cancellation comes from Dispose; the loop condition then ends the thread.
                    continue;
                }
                catch (Exception ex)
                {
                    _logger.LogException(ex);
                }
            }
        }

        /// <summary>
        /// Replays logs of earlier sessions one file at a time, oldest name first, until none are
        /// left or the collector is disposed.
        /// </summary>
        private void UploadPreviousSessionsLoop()
        {
            // Paths never picked again: the current session's own log and logs that could not be
            // deleted.
            var sessionsInUse = new HashSet<string>
            {
                _currentSessionLogPath
            };

            while (!_disposed)
            {
                // Select the path of the oldest session that is no longer in progress.
                string? sessionPath;
                try
                {
                    sessionPath = _fileSystemProvider.GetFiles(UnsentEventsDirectory, "*.xml.gzip", SearchOption.TopDirectoryOnly)
                                                     .Except(sessionsInUse)
                                                     .OrderBy(path => Path.GetFileName(path)).FirstOrDefault();
                }
                catch
                {
                    // Any listing failure, such as the folder having been deleted, ends this
                    // thread.
                    break;
                }

                if (sessionPath is null)
                {
                    break;
                }

                try
                {
                    var name = Path.GetFileName(sessionPath);
                    // The id is the name up to the first dot, e.g. "12345.xml.gzip" gives 12345; a
                    // parse failure is logged and the file is still deleted.
                    var sessionId = long.Parse(name[..name.IndexOf('.')]);

                    UserAction[] actions;
                    using (var stream = new GZipStream(_fileSystemProvider.OpenRead(sessionPath), CompressionMode.Decompress))
                    {
                        actions = (UserAction[])UserActionSerializer.ReadObject(stream);
                    }

                    // Re-splits into reports of at most 50, e.g. 120 actions give reports of 50,
                    // 50 and 20.
                    for (var i = 0; i < actions.Length; i += ActionBatchSize)
                    {
                        UploadReportAsync(new UserActionReport(_fingerprint, sessionId, actions.Skip(i).Take(ActionBatchSize))).GetAwaiter().GetResult();
                    }
                }
                catch (OperationCanceledException)
                {
                    // The finally block runs first but keeps the file because Dispose has set the
                    // flag, so the log is replayed next run; the loop then ends.
                    continue;
                }
                catch (Exception ex)
                {
                    _logger.LogException(ex);
                }
                finally
                {
                    // After success or any non-cancellation failure the file is deleted, so an
                    // unreadable log is not retried.
                    if (!_disposed)
                    {
                        try
                        {
                            _fileSystemProvider.Delete(sessionPath);
                        }
                        catch (Exception ex)
                        {
                            _logger.LogException(ex, "Could not delete session log", LogLevel.Info);
                            // Excluding it keeps the next iteration from picking the same
                            // undeletable file forever.
                            sessionsInUse.Add(sessionPath);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Retries once a minute until the client accepts the report; cancellation from Dispose
        /// propagates from the send or the delay to the calling loop.
        /// </summary>
        private async Task UploadReportAsync(UserActionReport report)
        {
            while (!_disposed)
            {
                try
                {
                    // Serialized inside the loop because the report's Timestamp reads the clock,
                    // so each attempt carries the time it was sent.
                    var json = JsonConvert.SerializeObject(report, Formatting.None, UserReportSerializerSettings);
                    await _clickTrackingClient.SendReportAsync(json, _uploadCancellationTokenSource.Token);
                    break;
                }
                catch (Exception ex) when (ex is not OperationCanceledException)
                {
                    _logger.LogException(ex);
                    await Task.Delay(TimeSpan.FromMinutes(1), _uploadCancellationTokenSource.Token);
                }
            }
        }

        /// <summary>
        /// Overwrites the current session log with the given actions; IOExceptions are logged and
        /// the log keeps its earlier contents.
        /// </summary>
        private void SerializeActions(IEnumerable<UserAction> actions)
        {
            // Materialized once, since the source may be a live view of the job queue.
            var actionsArray = actions.ToArray();

            try
            {
                // Recreated on every write because the folder may have been deleted in the
                // meantime.
                _fileSystemProvider.CreateDirectory(UnsentEventsDirectory);

                if (!actionsArray.Any())
                {
                    // An empty session leaves no file, so nothing is replayed by a later session.
                    _fileSystemProvider.Delete(_currentSessionLogPath);
                    return;
                }

                using (var stream = new GZipStream(_fileSystemProvider.OpenWrite(_currentSessionLogPath), CompressionLevel.Optimal))
                {
                    UserActionSerializer.WriteObject(stream, actionsArray);
                }
            }
            catch (IOException ex)
            {
                _logger.LogException(ex);
            }
        }

        /// <summary>
        /// Stops event intake, then shuts the threads down in an order that lets the final log
        /// write see every unsent job.
        /// </summary>
        public void Dispose()
        {
            if (_disposed)
            {
                return;
            }

            // Unsubscribing first stops new actions from arriving while the threads shut down.
            Core.Gui.ClickTracking.ClickTracking.ClickPathGenerated -= ClickTracking_ClickPathGenerated;
            WindowActionReporter.WindowActionGenerated -= UserActionGenerated;
            CommandObserver.CommandExecuted -= CommandObserver_CommandExecuted;
            LegacyCommandObserver.LegacyCommandExecuted -= LegacyCommandObserver_LegacyCommandExecuted;
            CollaborationObserver.CollaborationAction -= UserActionGenerated;
            ExportObserver.ExportComplete -= UserActionGenerated;
            _assetPlacementController.AssetPlaced -= UserActionGenerated;
            _rendererAssetInteractionController.AssetPlaced -= UserActionGenerated;
            HotkeyReporter.HotkeyHandled -= UserActionGenerated;
            _settingsProvider.CurrentSettingsData.SettingChanged -= SettingsProvider_SettingChanged;
            _projectSettings.SettingChanged -= ProjectSettings_SettingChanged;
            MaterialLibraryImportObserver.MaterialImportComplete -= UserActionGenerated;
            _inputDeviceHandler.PropertyChanged -= OnInputDeviceChanged;
            _authenticationManager.AccountAction -= UserActionGenerated;

            // Set before waking the threads so each loop sees it after its wait returns.
            _disposed = true;
            // Our jobs are short so we can block the host Cad application for a bit waiting for our other thread to exit.
            _uploadCancellationTokenSource.Cancel();
            // Cancels any running send or retry delay and wakes the upload thread so it can exit.
            _uploadWait.Set();
            _uploadThread.Join();
            // The processing thread is stopped after the upload thread, so its final log write
            // includes every job left unsent.
            _queueWait.Set();
            _processQueueThread.Join();
            // Wait handles are disposed only after both threads that use them have exited.
            _queueWait.Dispose();
            _uploadWait.Dispose();
            // Joined before the token source is disposed, since its uploads use that token.
            _uploadPreviousSessionsThread?.Join();
            _uploadCancellationTokenSource.Dispose();
        }
    }
}
