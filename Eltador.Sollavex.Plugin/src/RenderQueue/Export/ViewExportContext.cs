using Eltador.Cad.Views;
using Eltador.Sollavex.Plugin.Api.Marshaling;
using Eltador.Sollavex.Plugin.RenderQueue.Export;
using Eltador.Sollavex.Plugin.Timers;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.CompilerServices;

namespace Eltador.Sollavex.Plugin.RenderQueue.Export
{
    /// <summary>
    /// Export phase for one view, with the same fifteen-second first window as the asset phase.
    /// </summary>
    public class ViewExportContext : ExportContext
    {
        protected override TimeSpan TransactionDelay { get; set; } = ExportTransactionDelay;
        /// <summary>
        /// Off until the watchdog or EnableIdleTimeout turns it on.
        /// </summary>
        protected override bool IsIdleTimeoutEnabled { get; set; } = false;

        // We wait a longer delay the first time as the furure export on the main thread may keep us
        // from exporting a lot of geometries for a lng time, for example during a large window or wall movement.
        private static readonly TimeSpan InitalExportTransactionDelay = TimeSpan.FromSeconds(15);
        private static readonly TimeSpan ExportTransactionDelay = TimeSpan.FromSeconds(1);
        private static readonly TimeSpan ExtendedTransactionDelay = TimeSpan.FromSeconds(5);   // Extende the transaction delay after the first transaction.
                                                                                               // We support shared components, so we don't know what components come after the first transaction.

        public ViewExportContext(ISingleTickTimer timer, ICadView view, ILogger logger) :
            base(timer, logger)
        {
            View = view;
        }

        public ICadView View { get; }

        protected override void StartWatchDog()
        {
            Timer.Restart(InitalExportTransactionDelay);
        }

        protected override void OnTransactionStarted(EventMetadata metadata)
        {
            base.OnTransactionStarted(metadata);
            // Only the start of the second transaction switches to five seconds, and it then stays
            // there for all later transactions.
            TransactionDelay = CommittedTransactions == 1 ? ExtendedTransactionDelay : TransactionDelay;
        }
    }
}
