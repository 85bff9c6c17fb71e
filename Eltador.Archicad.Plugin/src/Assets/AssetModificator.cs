/*
 * Applies batches of create, delete and modify operations to placed assets inside one host undo
 * scope. Each operation is dispatched by its type. Transforms are checked against a scale limit
 * before any host call. Instance ids are mapped back from the flat world to host GUIDs. Any
 * non-success host code becomes an exception, which is recorded per operation rather than stopping
 * the batch.
 */
using Eltador.Archicad.ArchicadApi;
using Eltador.Archicad.Plugin.RenderingSync.Geometry;
using ArchicadTransform = Eltador.Archicad.Plugin.RenderingSync.Geometry.ArchicadTransform;
using Eltador.Cad.Assets;
using Eltador.Cad.FlatWorld;
using Eltador.Localization;
using GlmSharp;

namespace Eltador.Archicad.Plugin.Assets;

public class AssetModificator
{
    private readonly IHostApi _hostApi;

    public AssetModificator(IHostApi hostApi)
    {
        _hostApi = hostApi;
    }

    /// <summary>
    /// Returns one result per operation, in the same order as the operations. A failure in one
    /// operation does not stop the ones after it.
    /// </summary>
    public AssetOperationResult[] ExecuteAssetOperations(
        IProgress<int> progress,
        FlatWorldContext worldContext,
        params ICadAssetOperation[] operations)
    {
        var results = new List<AssetOperationResult>();

        _hostApi.ACWAPI_ExecuteInUndoScope_Safe(Eltador.Localization.Assets.Modification_ModifyAssets_Title, () =>
        {
            foreach (var operation in operations)
            {
                try
                {
                    Execute(operation, worldContext);
                    results.Add(AssetOperationResult.Success);
                }
                catch (Exception exception)
                {
                    results.Add(AssetOperationResult.Exception(exception));
                }

                // Progress reports the count of finished operations, failures included. For
                // example, the second operation reports 2.
                progress?.Report(results.Count);
            }

            // If no operation succeeded, including the case of an empty batch, the scope returns
            // UndoCommandCancelled so no undo step is kept. A single success keeps the whole
            // scope.
            if (!results.Any(x => x.WasSuccessful))
            {
                return HostApiErrCode.UndoCommandCancelled;
            }

            return HostApiErrCode.NoError;
        });

        return results.ToArray();
    }

    private void Execute(
        ICadAssetOperation operation,
        FlatWorldContext worldContext)
    {
        switch (operation)
        {
            case CreateOperation create:
                Create(create);
                break;
            case DeleteOperation delete:
                Delete(delete, worldContext);
                break;
            case ModifyOperation modify:
                Modify(modify, worldContext);
                break;
            default:
                // Unknown operation types throw, which the loop records as a failed result.
                throw new ArgumentOutOfRangeException(nameof(operation));
        }
    }

    private void Create(CreateOperation createOperation)
    {
        // Validation runs before marshaling, so a rejected transform never pins any buffers.
        ValidateTransform(createOperation.Transformation);

        var assetData = AssetMarshaling.GetFromAsset(createOperation.Asset, out var cleanup);

        try
        {
            ArchicadTransform transform = ArchicadTransformations.EltadorToArchicad(createOperation.Transformation);
            ValidateErrorCode(_hostApi.ELTADOR_PlaceAssetAt(ref assetData, (Eltador.Archicad.ArchicadApi.ArchicadTransform)transform, createOperation.ParametricOptionsData));
        }
        finally
        {
            // The finally block unpins the asset buffers even when the transform conversion or the
            // host call throws.
            cleanup?.Invoke();
        }
    }

    private void Delete(
        DeleteOperation deleteOperation,
        FlatWorldContext worldContext)
    {
        var instanceGuid = ExtractAssetInstanceId(worldContext, deleteOperation.AssetInstanceId);
        ValidateErrorCode(_hostApi.ELTADOR_DeleteAsset(ref instanceGuid));
    }

    private void Modify(
        ModifyOperation modifyOperation,
        FlatWorldContext worldContext)
    {
        ValidateTransform(modifyOperation.Transformation);

        var instanceGuid = ExtractAssetInstanceId(worldContext, modifyOperation.AssetInstanceId);
        ArchicadTransform transform = ArchicadTransformations.EltadorToArchicad(modifyOperation.Transformation);

        ValidateErrorCode(_hostApi.ELTADOR_ModifyAsset(ref instanceGuid, (Eltador.Archicad.ArchicadApi.ArchicadTransform)transform,
            modifyOperation.ParametricOptionsData));
    }

    private static Guid ExtractAssetInstanceId(FlatWorldContext worldContext, FlatWorldContentInstanceId assetInstanceId)
    {
        // Takes the leaf of the path mapped back from the flat-world id and casts its Id to Guid.
        // An id of another type throws InvalidCastException, which ExecuteAssetOperations records
        // as a failure.
        return (Guid)worldContext.ReverseMapInstanceId(assetInstanceId).PathFromRootToLeaf.Last().Id;
    }

    private static void ValidateErrorCode(HostApiErrCode returnCode)
    {
        if (returnCode != HostApiErrCode.NoError)
        {
            throw new InvalidOperationException($"Asset operation failed with error code {returnCode}");
        }
    }

    /// <summary>
    /// A scale above this limit is rejected before any transform is sent to the host.
    /// </summary>
    public const double MaxScale = 10_000_000;

    /// <summary>
    /// Checks the length of the xyz part of each of the first three columns, which is the scale
    /// along each axis. For example, the column (0, 20,000,000, 0) has length 2e7, which exceeds
    /// 1e7, so the check throws. A negative (mirrored) scale still passes because a length is never
    /// negative.
    /// </summary>
    private void ValidateTransform(dmat4 transformation)
    {
        // Verify that the scale does not exceed Cad limit (From scale factor tolerance)
        if (transformation.Column0.xyz.Length > MaxScale ||
            transformation.Column1.xyz.Length > MaxScale ||
            transformation.Column2.xyz.Length > MaxScale)
        {
            throw new InvalidOperationException($"Requested scale exceeds the CADs scale factor limit of {MaxScale}\"");
        }
    }
}
