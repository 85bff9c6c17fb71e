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
    /// Export phase that can start on its own: a watchdog restart opens a long first window, and
    /// later idle timeouts use the one-second transaction delay.
    /// </summary>
    public class AssetExportContext : ExportContext
    {
        protected override TimeSpan TransactionDelay { get; set; } = TimeSpan.FromSeconds(1);
        /// <summary>
        /// Off until the watchdog starts, so commits before then do not arm the idle timer.
        /// </summary>
        protected override bool IsIdleTimeoutEnabled { get; set; } = false;

        // We wait a longer delay the first time as the furure export on the main thread may keep us
        // from exporting a lot of geometries for a lng time, for example during a large window or wall movement.
        private static readonly TimeSpan InitalExportTransactionDelay = TimeSpan.FromSeconds(15);

        public AssetExportContext(ISingleTickTimer timer, ILogger logger) :
            base(timer, logger)
        { }

        protected override void StartWatchDog()
        {
            // The first window is fifteen seconds, so a slow first export is not cut short by the
            // shorter transaction delay.
            Timer.Restart(InitalExportTransactionDelay);
        }
    }
}
