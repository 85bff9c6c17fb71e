/*
 * Tracks one export as a state machine guarded by a single lock. Transactions start, progress and
 * commit through the Try methods, and each commit restarts an idle timer. When that timer ticks
 * while the context is waiting, the context unsubscribes, disposes the timer and completes the
 * task from WaitAsync. That result pairs the old data of the first commit with the new data of the
 * last. Subclasses set the delay, the timeout flag, the watchdog and the transaction hooks.
 */
using Eltador.Sollavex.Plugin.Api.Marshaling;
using Eltador.Sollavex.Plugin.Timers;
using System;
using System.Threading.Tasks;
using Eltador.Sollavex.Plugin.RenderQueue.Models;

namespace Eltador.Sollavex.Plugin.RenderQueue.Export
{
    public abstract class ExportContext : IExportContext
    {
        private readonly object _exportContextLock = new object();

        /// <summary>
        /// Completed at most once, from OnExportFinished, after which the state is Completed.
        /// </summary>
        private readonly TaskCompletionSource<(ExportedData OldData, ExportedData NewData)> _exportCompletion;
        /// <summary>
        /// Counts progress events across all transactions; used only in the completion log.
        /// </summary>
        private Int32 _transactionEvents = 0;

        protected readonly ILogger Logger;
        protected readonly ISingleTickTimer Timer;

        /// <summary>
        /// Moves from WaitingForStart to TransactionRunning, back to WaitingForIdleTimerTimeout on
        /// each commit, and to Completed on a tick while waiting; Completed is final.
        /// </summary>
        private ExportContextState _exportContextState = ExportContextState.WaitingForStart;

        /// <summary>
        /// Gates StartIdleTimeout; the watchdog start and EnableIdleTimeout both set it true, so a
        /// subclass starting with it off can turn it on later.
        /// </summary>
        protected virtual bool IsIdleTimeoutEnabled { get; set; } = true;
        protected abstract void StartWatchDog();
        protected int CommittedTransactions { get; private set; }

        protected abstract TimeSpan TransactionDelay { get; set; }

        private ExportedData? _initialExportedData;
        private ExportedData? _lastExportedData;

        protected ExportContext(ISingleTickTimer timer, ILogger logger)
        {
            Timer = timer;
            Logger = logger;
            Timer.Tick += OnExportFinished;

            _exportCompletion = new TaskCompletionSource<(ExportedData InitalData, ExportedData LastData)>();

            Logger.LogDebug(GetType().Name + " created.");
        }

        /// <summary>
        /// From WaitingForStart this runs the subclass watchdog and moves to waiting, so a tick can
        /// end an export that never commits; while already waiting it restarts the idle timer.
        /// </summary>
        void IExportContext.StartWatchDog()
        {
            lock (_exportContextLock)
            {
                IsIdleTimeoutEnabled = true;

                Logger.LogDebug($"{GetType().Name} start watch dog in state {_exportContextState}.");

                switch (_exportContextState)
                {
                    case ExportContextState.WaitingForStart:
                        StartWatchDog();
                        _exportContextState = ExportContextState.WaitingForIdleTimerTimeout;
                        break;
                    case ExportContextState.WaitingForIdleTimerTimeout:
                        StartIdleTimeout();
                        break;
                }
            }
        }

        /// <summary>
        /// Only restarts the timer while waiting; during a running transaction the flag takes
        /// effect at the next commit.
        /// </summary>
        public void EnableIdleTimeout()
        {
            lock (_exportContextLock)
            {
                IsIdleTimeoutEnabled = true;

                Logger.LogDebug($"{GetType().Name} enable idle timeout in state {_exportContextState}.");

                switch (_exportContextState)
                {
                    case ExportContextState.WaitingForIdleTimerTimeout:
                        StartIdleTimeout();
                        break;
                }
            }
        }

        /// <summary>
        /// Ticks in any other state are ignored, so a tick during a running transaction does not
        /// end the export.
        /// </summary>
        private void OnExportFinished(object sender, SingleTickTimerEventArgs e)
        {
            lock (_exportContextLock)
            {
                switch (_exportContextState)
                {
                    case ExportContextState.WaitingForIdleTimerTimeout:
                        Logger.LogInformation($"{GetType().Name} completed with {CommittedTransactions} transactions containing {_transactionEvents} events.");
                        Timer.Tick -= OnExportFinished;
                        Timer.Dispose();
                        _exportCompletion.SetResult((_initialExportedData!, _lastExportedData!));
                        _exportContextState = ExportContextState.Completed;
                        break;
                }
            }
        }

        public Task<(ExportedData oldData, ExportedData newData)> WaitAsync()
        {
            return _exportCompletion.Task;
        }

        /// <summary>
        /// Also allowed while waiting for the idle timeout, so a new transaction postpones
        /// completion; it returns false once a transaction is running or the export is completed.
        /// </summary>
        public bool TryStartTransaction(EventMetadata metadata)
        {
            lock (_exportContextLock)
            {
                switch (_exportContextState)
                {
                    case ExportContextState.WaitingForStart:
                    case ExportContextState.WaitingForIdleTimerTimeout:
                        OnTransactionStarted(metadata);
                        _exportContextState = ExportContextState.TransactionRunning;
                        return true;
                    default:
                        return false;
                }
            }
        }

        protected virtual void OnTransactionStarted(EventMetadata metadata)
        {
            // Stops the pending timer so the export cannot complete mid-transaction.
            Timer.Stop();
        }

        public bool TryProgressTransaction(EventMetadata metadata)
        {
            lock (_exportContextLock)
            {
                switch (_exportContextState)
                {
                    case ExportContextState.TransactionRunning:
                        OnTransactionProgress(metadata);
                        return true;
                    default:
                        return false;
                }
            }
        }

        protected virtual void OnTransactionProgress(EventMetadata metadata)
        {
            _transactionEvents++;
        }

        /// <summary>
        /// Only a running transaction can commit; the subclass hook runs before the state returns
        /// to waiting.
        /// </summary>
        public bool TryCommitTransaction(EventMetadata metadata, ExportedData oldData, ExportedData newData)
        {
            lock (_exportContextLock)
            {
                switch (_exportContextState)
                {
                    case ExportContextState.TransactionRunning:
                        OnTransactionCommitted(metadata, oldData, newData);
                        _exportContextState = ExportContextState.WaitingForIdleTimerTimeout;
                        return true;
                    default:
                        return false;
                }
            }
        }

        protected virtual void OnTransactionCommitted(EventMetadata metadata, ExportedData oldData, ExportedData newData)
        {
            CommittedTransactions++;

            // Keeps the first commit's old data; for example, commits A to B then B to C yield (A,
            // C).
            _initialExportedData ??= oldData;
            _lastExportedData = newData;
            StartIdleTimeout();
        }

        private void StartIdleTimeout()
        {
            // While disabled no timer is restarted, so the context waits until the flag is turned
            // on.
            if (IsIdleTimeoutEnabled)
                Timer.Restart(TransactionDelay);
        }

        private enum ExportContextState
        {
            WaitingForStart,
            WaitingForIdleTimerTimeout,
            TransactionRunning,
            Completed
        }
    }
}
