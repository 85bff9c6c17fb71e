/*
 * Turns CAD asset operations into Rhino edits. A tree path ends in a mesh id and, just before it,
 * the instance that holds that mesh. Instances at the top level produce a TopLevelOperation to be
 * executed later. Instances that are themselves definition geometry are edited on a
 * MutableInstanceDefinition: a copy of the definition named third from the end of the path, made
 * on first use and cached by definition id. Emptying a definition cascades removal of its
 * references up through every containing definition. Each staged definition accumulates the
 * indices of all operations that affected it, so later write or delete failures can be traced
 * back.
 */
namespace Eltador.Rhino.Plugin.Assets
{
  using System;
  using System.Collections.Generic;
  using System.Linq;

  using Eltador.Assets;
  using Eltador.Cad.Assets;
  using Eltador.Cad.ExportedWorld;
  using Eltador.Rhino.Plugin.Rendering;

  using global::Rhino;
  using global::Rhino.DocObjects;
  using global::Rhino.Geometry;

  using GlmSharp;

  using CadAssets = Eltador.Cad.Assets;

  public class AssetRepositoryCreateOperations
  {
    /// <summary>
    /// Keyed by definition Id; an entry whose Elements is empty marks that definition for deletion.
    /// </summary>
    public Dictionary<Guid, MutableInstanceDefinition> ModifiedInstanceDefinitions { get; } =
      new Dictionary<Guid, MutableInstanceDefinition> { };

    private readonly RhinoDoc _document;

    public AssetRepositoryCreateOperations(RhinoDoc document)
    {
      this._document = document;
    }

    /// <summary>
    /// Create operations need no lookup, so they are wrapped unchanged and their transformation is
    /// converted only at execution.
    /// </summary>
    public TopLevelOperation CreateOperation(CadAssets.CreateOperation createOperation, int operationIndex)
      => new TopLevelCreateOperation()
      {
        OperationIndex = operationIndex,
        Operation = createOperation,
      };

    /// <summary>
    /// Deletes the asset specified in <paramref name="deleteOperation"/>.
    /// </summary>
    /// <param name="deleteOperation">Specifies the asset to delete.</param>
    /// <param name="operationIndex">The index the operation that all changes in <see cref="ModifiedInstanceDefinitions"/> should be associated with.</param>
    /// <remarks>
    /// If the asset is not defined in the parent definition described by <see cref="CadAssets.DeleteOperation.TreePath"/>, an exception is thrown.
    /// If the parent definition does not contain any more elements afterwards, we need to remove its occurrence in its parent definition.
    /// To do that, we mark it as it can be deleted later on.
    /// </remarks>
    public TopLevelOperation? CreateOperation(CadAssets.DeleteOperation deleteOperation, int operationIndex)
    {
      var asset = this.FindAsset(deleteOperation.TreePath);

      if (asset.Instance.IsInstanceDefinitionGeometry)
      {
        var definition = this.FindParentDefinition(deleteOperation.TreePath);

        var mutableDefinition = this.GetMutableInstanceDefinition(definition);

        // Elements is keyed by instance object id. Removal fails if the instance is not in the
        // definition the path names, or if an earlier delete in the same batch already removed it.
        if (!mutableDefinition.Elements.Remove(asset.Instance.Id))
        {
          throw new ArgumentException("Asset not defined with correct entity path.");
        }

        // The index is recorded only after a successful removal, so only operations that actually
        // changed the definition share blame for it.
        mutableDefinition.OperationIndices.Add(operationIndex);

        if (!mutableDefinition.Elements.Any())
        {
          this.MarkInstancesOfEmptyDefinitionForDeletion(definition, mutableDefinition.OperationIndices);
        }

        return null;
      }

      // Top-level objects are captured now and deleted only when the returned operation is
      // executed.
      return new TopLevelDeleteOperation()
      {
        OperationIndex = operationIndex,
        ObjectToDelete = asset.Instance,
      };
    }

    /// <summary>
    /// Modifies the asset specified in <paramref name="modifyOperation"/>.
    /// </summary>
    /// <param name="modifyOperation">Specifies the asset to modify.</param>
    /// <param name="operationIndex">The index the operation that all changes in <see cref="ModifiedInstanceDefinitions"/> should be associated with.</param>
    /// <exception cref="ArgumentException"></exception>
    public TopLevelOperation? CreateOperation(CadAssets.ModifyOperation modifyOperation, int operationIndex)
    {
      var asset = this.FindAsset(modifyOperation.TreePath);

      var unitScaling = EltadorAssetManager.GetUnitScalingFactor(asset.MeshData);

      // Mesh-specific unit scaling takes precedence; without it the geometry is assumed to be in
      // document units, which makes the two scale factors equal.
      var geometryScalingFactor = unitScaling ?? AssetRepository.DocumentScaling(this._document);

      // This is the asset's target placement in Rhino world space, not a change relative to its
      // current placement.
      var transformation =
        AssetRepository.TransformIntoRhinoWorld(modifyOperation.Transformation, geometryScalingFactor, AssetRepository.DocumentScaling(this._document));

      if (asset.Instance.IsInstanceDefinitionGeometry)
      {
        var definition = this.FindParentDefinition(modifyOperation.TreePath);

        var mutableDefinition = this.GetMutableInstanceDefinition(definition);

        // The instance must still be staged; a delete earlier in the same batch makes this lookup
        // fail.
        if (!mutableDefinition.Elements.TryGetValue(asset.Instance.Id, out var content))
        {
          throw new ArgumentException("Asset not defined with correct entity path.");
        }

        var parentTransformation = this.GetParentTransformation(modifyOperation.TreePath);

        // A nested instance stores its transform relative to its container, so the world target is
        // pulled back through the inverse of the accumulated ancestor transforms.
        var transformationInParent = parentTransformation.Inverse * transformation;

        // The element is replaced by a new reference to the same nested definition with the local
        // transform, keeping its attributes; a later modify of the same asset in the batch
        // overwrites this entry.
        mutableDefinition.Elements[asset.Instance.Id] = new InstanceDefinitionContent
          {
            Geometry = new InstanceReferenceGeometry(asset.Instance.InstanceDefinition.Id, transformationInParent.ToTransform()),
            Attributes = content.Attributes,
            ParametricOptionsData = modifyOperation.ParametricOptionsData,
          };

        mutableDefinition.OperationIndices.Add(operationIndex);

        return null;
      }

      // The delta is chosen so that delta · current = target, because a document transform
      // multiplies onto the object's existing placement.
      var transformationDelta = transformation * asset.Instance.InstanceXform.ToGlm().Inverse;

      return new TopLevelModifyOperation
        {
          OperationIndex = operationIndex,
          ObjectToModify = asset.Instance,
          TransformationDelta = transformationDelta,
          ParametricOptionsData = modifyOperation.ParametricOptionsData,
        };
    }

    /// <summary>
    /// Reads the last two path entries: the leaf is the mesh and its parent is the instance. Each
    /// must be non-null, carry a Guid Id and resolve to an object of the expected type.
    /// </summary>
    private (InstanceObject Instance, MeshObject MeshData) FindAsset(TreePath treePath)
    {
      var path = treePath.PathFromRootToLeaf;

      Guid meshId;
      if (path.Length >= 1 && path[path.Length - 1] is { Id: Guid leafId })
      {
        meshId = leafId;
      }
      else
      {
        throw new ArgumentException("Asset not defined with correct entity path.");
      }

      Guid instanceId;
      if (path.Length >= 2 && path[path.Length - 2] is { Id: Guid parentId })
      {
        instanceId = parentId;
      }
      else
      {
        throw new ArgumentException("Asset not defined with correct entity path.");
      }

      // The `as` cast makes an object of the wrong type fail exactly like a missing one.
      var meshObject = this._document.Objects.FindId(meshId) as MeshObject;
      if (meshObject == null)
      {
        throw new ArgumentException($"MeshObject with id {meshId} could not be found in document {this._document.Name}.");
      }

      var instanceObject = this._document.Objects.FindId(instanceId) as InstanceObject;
      if (instanceObject == null)
      {
        throw new ArgumentException($"InstanceObject with id {instanceId} could not be found in document {this._document.Name}.");
      }

      return (InstanceObject: instanceObject, MeshData: meshObject);
    }

    /// <summary>
    /// The entry third from the end is the instance whose definition holds the asset instance. For
    /// example, in [root, A, B, mesh] the asset instance is B and the definition returned is A's.
    /// </summary>
    private InstanceDefinition FindParentDefinition(TreePath treePath)
    {
      var path = treePath.PathFromRootToLeaf;

      Guid parentInstanceId;
      if (path.Length >= 3 && path[path.Length - 3] is { Id: Guid id })
      {
        parentInstanceId = id;
      }
      else
      {
        throw new ArgumentException("Asset not defined with correct entity path.");
      }

      var parentInstanceObject = this._document.Objects.FindId(parentInstanceId) as InstanceObject;
      if (parentInstanceObject == null)
      {
        throw new ArgumentException($"Parent InstanceObject with id {parentInstanceId} could not be found in document {this._document.Name}.");
      }

      return parentInstanceObject.InstanceDefinition;
    }

    private dmat4 GetParentTransformation(TreePath treePath)
    {
      var path = treePath.PathFromRootToLeaf;

      // Only paths that start at the special root instance and hold at least root, instance and
      // mesh are accepted.
      if (path.Length < 3 || path[0] != ExportId.SpecialRootInstance)
      {
        throw new ArgumentException("Asset not defined with correct entity path.");
      }

      var transformation = dmat4.Identity;
      // Multiplies the instance transforms of the entries between root and the asset instance,
      // outermost on the left. [root, A, B, mesh] yields A's transform alone; [root, A, C, B,
      // mesh] yields A·C.
      for (var i = 1; i < path.Length - 2; i++)
      {
        if (path[i] is { Id: Guid id } && this._document.Objects.FindId(id) is InstanceObject instanceObject)
        {
          transformation *= instanceObject.InstanceXform.ToGlm();
        }
        else
        {
          throw new ArgumentException("Asset not defined with correct entity path.");
        }
      }

      return transformation;
    }

    /// <summary>
    /// Every definition that contains a reference to the emptied one is staged, inherits the
    /// operation indices for error reporting, and loses those references; a container left empty
    /// recurses upward in the same way.
    /// </summary>
    private void MarkInstancesOfEmptyDefinitionForDeletion(InstanceDefinition definition, HashSet<int> operationIndices)
    {
      var references = definition.GetContainers();
      foreach (var reference in references)
      {
        var mutableInstanceDefinition = this.GetMutableInstanceDefinition(reference);
        mutableInstanceDefinition.OperationIndices.UnionWith(operationIndices);

        // Remove references to nested definition
        foreach (var instanceObjectId in mutableInstanceDefinition.Elements.Where(
            x => x.Value.Geometry is InstanceReferenceGeometry geo && geo.ParentIdefId == definition.Id)
          .Select(x => x.Key).ToList())
        {
          mutableInstanceDefinition.Elements.Remove(instanceObjectId);
        }

        if (!mutableInstanceDefinition.Elements.Any())
        {
          this.MarkInstancesOfEmptyDefinitionForDeletion(reference, mutableInstanceDefinition.OperationIndices);
        }
      }
    }

    /// <summary>
    /// The first request snapshots the definition's objects, reading parametric options from each
    /// object's attributes. Later requests return the cached copy, so edits from several operations
    /// accumulate on one copy.
    /// </summary>
    private MutableInstanceDefinition GetMutableInstanceDefinition(InstanceDefinition definition)
    {
      if (this.ModifiedInstanceDefinitions.TryGetValue(definition.Id, out var mutableInstanceDefinition))
      {
        return mutableInstanceDefinition;
      }

      mutableInstanceDefinition = new MutableInstanceDefinition { Definition = definition };
      foreach (var instanceObject in definition.GetObjects())
      {
        var parametricOptionsData = EltadorAssetManager.ReadParametricOptions(instanceObject.Attributes);

        mutableInstanceDefinition.Elements[instanceObject.Id] = new InstanceDefinitionContent
        {
          Geometry = instanceObject.Geometry,
          Attributes = instanceObject.Attributes,
          ParametricOptionsData = parametricOptionsData,
        };
      }

      this.ModifiedInstanceDefinitions[definition.Id] = mutableInstanceDefinition;

      return mutableInstanceDefinition;
    }
  }
}
