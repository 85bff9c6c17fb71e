using System;
using System.Threading.Tasks;

using Eltador.Cad.Assets;
using Eltador.Cad.Materials;
using Eltador.Cad.Views;
using Eltador.Sollavex.Plugin.Api.Marshaling;
using Eltador.Sollavex.Plugin.RenderQueue.Models;

namespace Eltador.Sollavex.Plugin.RenderQueue
{
  /// <summary>
  /// A queue that transfers events of the observer to the render queue, and executes them in sequence.
  /// </summary>
  public interface IRenderQueue
  {
    /// <summary>
    /// Sollavex document object.
    /// </summary>
    ISollavexDocument Document { get; }

    /// <summary>
    /// Every RenderQueue gets an unique ID to avoid unnecessary RenderQueue Closure.
    /// </summary>
    Guid                 Id       { get; }

    /// <summary>
    /// Object-id of the current viewport (Sollavex document window).
    /// </summary>
    int                  ViewPaneId { get; }

    /// <summary>
    /// All exported objects, tessellations, materials etc. within this render queue.
    /// </summary>
    ExportedData         ExportedData { get; }

    /// <summary>
    /// Event that will be raised when camera view should get updated.
    /// </summary>
    event EventHandler<CameraDiffUpdateEventArgs> CameraDiffUpdate;

    /// <summary>
    /// Event that will be raised when materials, tessellations and objects within the document have been changed.
    /// </summary>
    event EventHandler<ExportedWorldDiffUpdateEventArgs> ExportedWorldDiffUpdate;

    /// <summary>
    /// Event that will be raised when the position of the sun changed.
    /// </summary>
    event EventHandler<SunPositionDiffUpdateEventArgs> SunPositionDiffUpdate;

    /// <summary>
    /// Event that will be raised when render queue was closed.
    /// </summary>
    event EventHandler RenderQueueClosed;

    /// <summary>
    /// Called when RenderQueue is started. Mainly used for initiating full export.
    /// </summary>
    Task<ExportedData> InitializeAndFullExportDocumentAsync(Cad.IExportProgress progress);

    /// <summary>
    /// Tries to close the render queue asynchronously, if it is not already closing/closed.
    /// </summary>
    /// <returns>True if the queue is closing or closed.</returns>
    bool TryClose();

    /// <summary>
    /// Snapshot only; the state can change right after the call returns.
    /// </summary>
    RenderQueueState GetState();
    /// <summary>
    /// Exports the given view and then restores the previous view state, so the document view is
    /// left as it was.
    /// </summary>
    Task<ExportedData> ExportViewAndRestoreViewStateAsync(ISollavexView view);
    /// <summary>
    /// Unlike the method above, the selected view stays active after export.
    /// </summary>
    Task<ExportedData> SelectAndExportViewAsync(ISollavexView view);

    /// <summary>
    /// Returns per-operation results together with the data exported after all operations ran.
    /// </summary>
    Task<(AssetOperationResult[] results, ExportedData data)> ExecuteAssetOperationsAndExportAsync(IProgress<int> progress, params ICadAssetOperation[] operations);

    /// <summary>
    /// Synchronous, unlike the other export calls; returns the data after the replacement.
    /// </summary>
    ExportedData ReplaceMaterial(ICadMaterial material, Cad.Materials.Material materialData);
  }
}
