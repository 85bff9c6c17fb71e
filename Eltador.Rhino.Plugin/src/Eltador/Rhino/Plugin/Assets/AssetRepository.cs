/*
 * Applies CAD asset operations to a Rhino document in two phases. CreateOperation converts each
 * operation: edits to top-level instances come back as TopLevelOperation objects to run through
 * ExecuteTopLevel, while edits to instances nested inside instance definitions are staged on the
 * shared create-operations helper and yield null. After conversion, ModifyInstanceDefinitions
 * writes the staged definitions that still hold elements, and DeleteInstanceDefinitions removes
 * the ones left empty. Failures in those two steps are not thrown; they are collected in Errors
 * under every operation index that touched the failing definition.
 */
namespace Eltador.Rhino.Plugin.Assets
{
  using System;
  using System.Collections.Generic;
  using System.Linq;

  using Eltador.Rhino.Plugin.Rendering;

  using global::Rhino;
  using global::Rhino.DocObjects;
  using global::Rhino.FileIO;
  using global::Rhino.Geometry;
  using global::Rhino.Render;

  using GlmSharp;

  using CadAssets = Eltador.Cad.Assets;

  public class AssetRepository
  {
    /// <summary>
    /// Each entry pairs the index of a source operation with its exception, so one exception
    /// appears once for every index that shared the failing definition.
    /// </summary>
    public List<(int OperationIndex, Exception)> Errors { get; } = new List<(int OperationIndex, Exception)> { };

    private readonly RhinoDoc _document;
    private readonly AssetRepositoryExecuteOperations _assetRepositoryExecuteOperations;
    private readonly AssetRepositoryCreateOperations _assetRepositoryCreateOperations;

    public AssetRepository(RhinoDoc document)
    {
      this._document = document;
      // Both helpers wrap the same document; the create helper's staged definitions are what the
      // later write and delete passes read.
      this._assetRepositoryExecuteOperations = new AssetRepositoryExecuteOperations(document);
      this._assetRepositoryCreateOperations = new AssetRepositoryCreateOperations(document);
    }

    /// <summary>
    /// Executes the given top level operation.
    /// </summary>
    public void ExecuteTopLevel(TopLevelOperation? operation)
    {
      switch (operation)
      {
        case TopLevelCreateOperation topLevelCreateOperation:
          this._assetRepositoryExecuteOperations.ExecuteTopLevel(topLevelCreateOperation);
          return;
        case TopLevelDeleteOperation topLevelDeleteOperation:
          this._assetRepositoryExecuteOperations.ExecuteTopLevel(topLevelDeleteOperation);
          return;
        case TopLevelModifyOperation topLevelModifyOperation:
          this._assetRepositoryExecuteOperations.ExecuteTopLevel(topLevelModifyOperation);
          return;
        default:
          // Only the three known subclasses are dispatched; any other subclass is rejected here.
          throw new ArgumentException($"Invalid operation type {operation!.GetType().FullName}");
      }
    }

    /// <summary>
    /// Gets a top level operation that does the same as the given operation.
    /// </summary>
    public TopLevelOperation? CreateOperation(CadAssets.ICadAssetOperation operation, int operationIndex)
      => operation switch
      {
        CadAssets.CreateOperation createOperation => this._assetRepositoryCreateOperations.CreateOperation(createOperation, operationIndex),
        CadAssets.DeleteOperation deleteOperation => this._assetRepositoryCreateOperations.CreateOperation(deleteOperation, operationIndex),
        CadAssets.ModifyOperation modifyOperation => this._assetRepositoryCreateOperations.CreateOperation(modifyOperation, operationIndex),
        _ => throw new ArgumentException($"Invalid operation type {operation.GetType().FullName}"),
      };

    /// <summary>
    /// Writes the all instance definitions that were created by <see cref="CreateOperation(CadAssets.ICadAssetOperation, int)"/> to the document.
    /// </summary>
    /// <remarks>
    /// This can only be done after <see cref="CreateOperation(CadAssets.ICadAssetOperation, int)"/> has been called.
    /// </remarks>
    public void ModifyInstanceDefinitions()
    {
      // Only definitions that still have elements are rewritten; emptied ones are left for
      // DeleteInstanceDefinitions.
      foreach (var mutableInstanceDefinition in
        this._assetRepositoryCreateOperations.ModifiedInstanceDefinitions.Values.Where(x => x.Elements.Any()))
      {
        try
        {
          // Parametric options are written into each element's attributes before ModifyGeometry
          // consumes those attributes. A failure is only noted at this point, so the geometry is
          // still applied and the failure is reported afterward.
          var allParametricOptionsDataChangesApplied = true;
          foreach (var instanceDefinitionContent in mutableInstanceDefinition.Elements.Values)
          {
            allParametricOptionsDataChangesApplied &= EltadorAssetManager.WriteParametricOptions(
              instanceDefinitionContent.Attributes,
              instanceDefinitionContent.ParametricOptionsData);
          }

          // The contents are materialised once so both projections below enumerate the same
          // sequence, keeping geometry and attributes paired by position.
          var allContents = mutableInstanceDefinition.Elements.Values.ToList();
          if (!this._document.InstanceDefinitions.ModifyGeometry(
            mutableInstanceDefinition.Definition.Index,
            allContents.Select(x => x.Geometry),
            allContents.Select(x => x.Attributes)))
          {
            throw new InvalidOperationException($"Could not modify {mutableInstanceDefinition} to apply asset changes.");
          }

          if (!allParametricOptionsDataChangesApplied)
          {
            throw new InvalidOperationException($"Could not modify all parametricOptionChanges in {mutableInstanceDefinition}.");
          }
        }
        catch (Exception ex)
        {
          // Recording the error under every contributing index and continuing lets the remaining
          // definitions still be written.
          this.Errors.AddRange(mutableInstanceDefinition.OperationIndices.Select(i => (i, ex)));
        }
      }
    }

    /// <summary>
    /// Deletes the all Definitions that were visited for deletion by <see cref="CreateOperation(CadAssets.ICadAssetOperation, int)"/> from the document.
    /// </summary>
    /// <remarks>
    /// This can only be done after <see cref="CreateOperation(CadAssets.ICadAssetOperation, int)"/> has been called.
    /// </remarks>
    public void DeleteInstanceDefinitions()
    {
      // Definitions whose staged element set became empty, either from deletions or from cascading
      // removal of nested references.
      var definitionsToDelete =
        this._assetRepositoryCreateOperations.ModifiedInstanceDefinitions.Values.Where(x => !x.Elements.Any())
          .ToList();

      bool CanSafelyDelete(MutableInstanceDefinition mutableInstanceDefinition)
      {
        // The argument 2 is OnlyNestedInOtherDefinitions in WhereToLook's ordering, so only
        // references nested in other definitions block deletion; top-level references are removed
        // by Delete itself.
        if (mutableInstanceDefinition.Definition.InUse(2))
        {
          return false;
        }

        return true;
      }

      // Each pass deletes every definition that is currently unblocked, then retries only the
      // blocked ones. For example, if empty A is nested only in empty B, the first pass deletes B
      // and the second pass re-checks A.
      while (definitionsToDelete.Any())
      {
        var canBeDeleted = definitionsToDelete.GroupBy(CanSafelyDelete).ToDictionary(x => x.Key, x => x.ToList());

        // If no definition is unblocked, further passes cannot make progress, so every remaining
        // definition is reported as failed.
        if (!canBeDeleted.TryGetValue(true, out var safeToDeleteDefinitions))
        {
          // Could not delete any more instance definitions, exiting early
          foreach (var mutableInstanceDefinition in definitionsToDelete)
          {
            Exception error = new InvalidOperationException(
              $"Could not delete {mutableInstanceDefinition.Definition} because references could not be deleted.");
            this.Errors.AddRange(mutableInstanceDefinition.OperationIndices.Select(i => (i, error)));
          }

          break;
        }

        foreach (var mutableDefinition in safeToDeleteDefinitions)
        {
          try
          {
            // The arguments ask Rhino to delete reference objects as well and to do so quietly.
            if (!this._document.InstanceDefinitions.Delete(mutableDefinition.Definition.Index, true, true))
            {
              throw new InvalidOperationException(
                $"Could not delete {mutableDefinition.Definition} to apply asset changes.");
            }
          }
          catch (Exception ex)
          {
            this.Errors.AddRange(mutableDefinition.OperationIndices.Select(i => (i, ex)));
          }
        }

        // The blocked group becomes the next pass's input; if no definition was blocked, all were
        // handled and the loop ends.
        if (!canBeDeleted.TryGetValue(false, out definitionsToDelete))
        {
          break;
        }
      }
    }

    /// <summary>
    /// The rightmost factor acts first on a column vector: convert to the world basis, divide by
    /// the geometry scale, apply the transformation, multiply by the document scale, then convert
    /// back. With both scales at 1000 (a millimetre model), a 2 m translation becomes 2000 units.
    /// </summary>
    public static dmat4 TransformIntoRhinoWorld(dmat4 transformation, double geometryScalingFactor, double documentScalingFactor) =>
        RhinoGeometryParser.InverseWorldTransformation *
        dmat4.Scale(documentScalingFactor) *
        transformation *
        (dmat4.Scale(1 / geometryScalingFactor) * RhinoGeometryParser.WorldTransformation);

    public static Transform ToRhinoSpace(dmat4 transformation, double geometryScalingFactor, double documentScalingFactor) =>
      TransformIntoRhinoWorld(transformation, geometryScalingFactor, documentScalingFactor).ToTransform();

    /// <summary>
    /// Model units per metre, for example 1000 in a millimetre document and 1 in a metre document.
    /// </summary>
    public static double DocumentScaling(RhinoDoc document) =>
      RhinoMath.UnitScale(UnitSystem.Meters, document.ModelUnitSystem);
  }
}
