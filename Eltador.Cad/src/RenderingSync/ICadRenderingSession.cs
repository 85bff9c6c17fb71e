/*
 * Represents a running live sync session, which ICadRenderingSync.ExportAndStartLiveSyncAsync
 * returns. It stops the sync, exports the viewport, a document or a view, sets the capture state
 * and live update limits, overwrites materials, runs asset operations and lists BIM elements.
 */
using Eltador.Cad.Assets;
using Eltador.Cad.Bim;
using Eltador.Cad.Documents;
using Eltador.Cad.Materials;
using Eltador.Cad.Views;

namespace Eltador.Cad.RenderingSync;

public interface ICadRenderingSession
{
    Task StopLiveSyncAsync();

    Task ExportViewportAsync();

    Task ExportDocumentAsync(ICadDocument document);

    Task ExportViewAsync(ICadView view);

    Task SetReportedViewAsync(ICadView view);

    Task SetCaptureStateAsync(CaptureState captureState);

    Task SetLiveUpdatesRestrictionAsync(LiveUpdatesRestriction liveUpdatesRestriction);

    Task OverwriteMaterialAsync(ICadMaterial material, Material data);

    /// <summary>
    /// Because of params, callers can pass one operation or many. Progress arrives as int values,
    /// and an array of results comes back.
    /// </summary>
    Task<AssetOperationResult[]> ExecuteAssetOperationsAsync(IProgress<int> progress, params ICadAssetOperation[] operations);

    Task<IBimElement[]> GetAllBimElementsAsync();
}
