/*
 * Export context for incremental updates that runs the shared commit bookkeeping and then hands
 * the old and new cameras to a callback given at construction. It waits 250 ms of idle time after
 * each commit before completing. Its watchdog throws, so a watchdog start while still waiting for
 * the first transaction fails.
 */
using Eltador.Cad.Views;
using Eltador.Sollavex.Plugin.Api.Marshaling;
using Eltador.Sollavex.Plugin.RenderQueue.Export;
using Eltador.Sollavex.Plugin.Timers;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using Eltador.Sollavex.Plugin.RenderQueue.Models;

namespace Eltador.Sollavex.Plugin.RenderQueue.Export
{
    public class DiffExportContext : ExportContext
    {
        private readonly Action<(Cad.Views.Camera OldCamera, Cad.Views.Camera NewCamera)> _cameraDiffCallback;

        protected override TimeSpan TransactionDelay { get; set; } = TimeSpan.FromMilliseconds(250);

        public DiffExportContext(ISingleTickTimer timer, Action<(Cad.Views.Camera OldCamera, Cad.Views.Camera NewCamera)> cameraDiffCallback, ILogger logger) :
            base(timer, logger)
        {
            _cameraDiffCallback = cameraDiffCallback;
        }

        protected override void StartWatchDog()
        {
            throw new NotSupportedException("WatchDog should not be required for a DiffUpdate.");
        }

        protected override void OnTransactionCommitted(EventMetadata metadata, ExportedData oldData, ExportedData newData)
        {
            // The base call comes first, so the commit count, stored data and idle timer are
            // updated even if the callback fails.
            base.OnTransactionCommitted(metadata, oldData, newData);

            try
            {
                _cameraDiffCallback((oldData.Camera, newData.Camera));
            }
            catch (Exception ex)
            {
                // A callback error is logged and not rethrown, so the commit still counts and
                // TryCommitTransaction returns true; the callback runs inside the context lock.
                Logger.LogException(ex);
            }
        }
    }
}
