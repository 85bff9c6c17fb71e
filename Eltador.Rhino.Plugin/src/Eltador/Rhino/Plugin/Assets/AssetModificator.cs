/*
 * Applies a batch of asset operations to a Rhino document and collects failures by operation index
 * instead of stopping at the first one. Callers run ValidateTransformations, then AddOperations,
 * then Execute. Validation and creation errors go into _errors, and Execute skips any operation
 * whose index already has an error. The AssetRepository built from the document turns each input
 * into a TopLevelOperation, runs it, and then applies its pending instance-definition changes and
 * deletions. Progress is reported as a running count of finished operations.
 */
namespace Eltador.Rhino.Plugin.Assets;

using System;
using System.Collections.Generic;
using System.Linq;
using Cad.Assets;
using GlmSharp;
using global::Rhino;

public class AssetModificator
{
    private const double MaxScale = 10_000_000.0;
    private readonly IProgress<int> _progress;
    private readonly AssetRepository _assetRepository;
    /// <summary>
    /// Counter behind the progress reports; it grows by one for each failed creation and for each
    /// top-level operation that Execute visits.
    /// </summary>
    private int _numFinished;
    private readonly List<(int OperationIndex, Exception Exception)> _errors = new();
    private readonly List<TopLevelOperation> _topLevelOperations = new();

    public AssetModificator(RhinoDoc document, IProgress<int> progress)
    {
        _progress = progress;
        _assetRepository = new AssetRepository(document);
    }

    private void ReportProgressOfFinishedOperation()
    {
        int numFinished = ++_numFinished;
        _progress?.Report(numFinished);
    }

    public void ValidateTransformations(ICadAssetOperation[] operations)
    {
        for (int i = 0; i < operations.Length; i++)
        {
            ICadAssetOperation cadAssetOperation = operations[i];
            // Only modify and create operations carry a transformation; any other kind passes
            // validation.
            bool validated = cadAssetOperation is ModifyOperation modifyOperation
                ? Validate(modifyOperation.Transformation)
                : (cadAssetOperation is CreateOperation createOperation ? Validate(createOperation.Transformation) : true);
            if (!validated)
                _errors.Add((i, new InvalidOperationException($"Requested scale exceeds the CADs scale factor limit of {10000000.0}\"")));
        }
    }

    /// <summary>
    /// Column lengths are the scale along each axis, so a uniform scale of 2 gives lengths of 2 and
    /// passes, while 2e7 on any axis fails; exactly 1e7 still passes.
    /// </summary>
    private static bool Validate(dmat4 transformation) => transformation.Column0.xyz.Length <= 10000000.0 && transformation.Column1.xyz.Length <= 10000000.0 && transformation.Column2.xyz.Length <= 10000000.0;

    public void AddOperations(ICadAssetOperation[] operations)
    {
        for (int operationIndex = 0; operationIndex < operations.Length; ++operationIndex)
        {
            try
            {
                ICadAssetOperation cadAssetOperation = operations[operationIndex];
                // A null result adds no operation and reports no progress for that index.
                TopLevelOperation operation = _assetRepository.CreateOperation(cadAssetOperation, operationIndex);
                if (operation != null)
                    _topLevelOperations.Add(operation);
            }
            catch (Exception ex)
            {
                _errors.Add((operationIndex, ex));
                ReportProgressOfFinishedOperation();
            }
        }
    }

    public Dictionary<int, List<Exception>> Execute()
    {
        foreach (TopLevelOperation topLevelOperation in _topLevelOperations)
        {
            try
            {
                // An index that already holds a validation or creation error is not run, but its
                // progress is still counted in finally.
                if (_errors.All(t => t.Item1 != topLevelOperation.OperationIndex))
                    _assetRepository.ExecuteTopLevel(topLevelOperation);
            }
            catch (Exception ex)
            {
                _errors.Add((topLevelOperation.OperationIndex, ex));
            }
            finally
            {
                ReportProgressOfFinishedOperation();
            }
        }
        _assetRepository.ModifyInstanceDefinitions();
        _assetRepository.DeleteInstanceDefinitions();
        _errors.AddRange(_assetRepository.Errors);
        // Groups errors by index, e.g. (0,a), (2,b), (0,c) become {0: [a, c], 2: [b]}; indices
        // without errors are absent.
        return _errors.GroupBy(x => x.Item1).ToDictionary(g => g.Key, g => g.Select(x => x.Exception).ToList());
    }
}
