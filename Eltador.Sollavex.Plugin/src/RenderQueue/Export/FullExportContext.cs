using Eltador.Cad.Views;
using Eltador.Sollavex.Plugin.Api.Marshaling;
using Eltador.Sollavex.Plugin.RenderQueue.Export;
using Eltador.Sollavex.Plugin.Timers;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.CompilerServices;
using Eltador.Cad;
using Eltador.Localization;
using Eltador.Sollavex.Plugin.RenderQueue.Models;

namespace Eltador.Sollavex.Plugin.RenderQueue.Export
{
    /// <summary>
    /// Export phase for the full model that reports geometry progress over its first two
    /// transactions.
    /// </summary>
    public class FullExportContext : ExportContext
    {
        private readonly IExportProgress _progress;

        protected override TimeSpan TransactionDelay { get; set; } = FullExportTransactionDelay;
        /// <summary>
        /// Defaults to false, so completion waits for EnableIdleTimeout or the interface watchdog
        /// call.
        /// </summary>
        protected override bool IsIdleTimeoutEnabled { get; set; }

        // We wait a longer delay the first time as the furure export on the main thread may keep us
        // from exporting a lot of geometries for a lng time, for example during a large window or wall movement.
        private static readonly TimeSpan FullExportTransactionDelay = TimeSpan.FromSeconds(5);
        private static readonly TimeSpan ExportTransactionDelay = TimeSpan.FromSeconds(1);

        public FullExportContext(ISingleTickTimer timer, IExportProgress progress, ILogger logger) :
            base(timer, logger)
        {
            _progress = progress;
            
            // initial progress
            UpdateProgress(0, 0);
        }

        protected override void StartWatchDog()
        {
            throw new NotSupportedException("WatchDog should not be required for a FullExport");
        }

        protected override void OnTransactionStarted(EventMetadata metadata)
        {
            base.OnTransactionStarted(metadata);
            // The first transaction gets five seconds; every later transaction gets one.
            TransactionDelay = CommittedTransactions == 0 ? FullExportTransactionDelay : ExportTransactionDelay;
            
            // first transaction progress as soon as we know the total operations
            if (CommittedTransactions == 1)
                UpdateProgress(metadata.TotalOperations, metadata.CompletedOperations);
        }

        protected override void OnTransactionProgress(EventMetadata metadata)
        {
            base.OnTransactionProgress(metadata);

            // progress for second transaction
            if (CommittedTransactions == 1)
                UpdateProgress(metadata.TotalOperations, metadata.CompletedOperations);
        }

        protected override void OnTransactionCommitted(EventMetadata metadata, ExportedData oldData, ExportedData newData)
        {
            base.OnTransactionCommitted(metadata, oldData, newData);

            // final progress after second transaction
            if (CommittedTransactions == 2)
                UpdateProgress(metadata.TotalOperations, metadata.CompletedOperations);
        }

        private void UpdateProgress(ulong total, ulong completed)
        {
            // A zero total is raised to 1 to avoid division by zero; completed 3 of total 0 gives
            // 300, capped at 100.
            total = Math.Max(1, total);
            var progress = Math.Min((double)completed / total * 100, 100);
            
            _progress.ReportProgressAsync(new ProgressInfo((int)progress, Localization.Commands.Start_Progress_GeometryMaterials_Name));
        }
    }
}
