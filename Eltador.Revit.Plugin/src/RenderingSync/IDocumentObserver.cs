/*
 * Contract tying a Revit view to a synchronized live viewport and a FlatWorldContext. It starts at
 * a view with an initial and a long-term cancellation token, switches views, reloads materials and
 * exports the current world. It also clones the pending transaction, resends document information
 * and raises TransactionQueued.
 */
using Eltador.Cad.FlatWorld;
using Eltador.Revit.Plugin.Views;
using Eltador.Revit.Plugin.EmbeddedData;
using System;
using System.Threading;

namespace Eltador.Revit.Plugin.RenderingSync
{
    public interface IDocumentObserver
    {
        FlatWorldContext WorldContext { get; }

        event EventHandler<TransactionQueuedEventArgs> TransactionQueued;

        void StartAtView(RevitView revitView, ISynchronizedLiveViewport viewport, CancellationToken initialCancellationToken, CancellationToken longTermCancellationToken);
        void SwitchToView(RevitView revitView);
        void ReloadMaterials();
        void ExportCurrentWorld();
        RevitTransaction? GetPendingTransactionClone();
        /// <summary>
        /// Sends the rendered document's information again because of the given reason.
        /// </summary>
        void SendDocumentInformation(Message.DocumentMessageReason reason, ILogger logger);
    }
}
