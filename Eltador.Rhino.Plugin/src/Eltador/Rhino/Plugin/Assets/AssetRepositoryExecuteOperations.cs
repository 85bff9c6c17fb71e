namespace Eltador.Rhino.Plugin.Assets
{
  using System;
  using System.Collections.Generic;

  using Eltador.Rhino.Plugin.Rendering;

  using global::Rhino;
  using global::Rhino.DocObjects;

  using GlmSharp;

  using CadAssets = Eltador.Cad.Assets;

  public class AssetRepositoryExecuteOperations
  {
    private readonly RhinoDoc _document;
    private readonly DefinitionNameCache _definitionNameCache;

    /// <summary>
    /// Each asset and source pair gets a definition created once per repository, and later creates
    /// reuse its index.
    /// </summary>
    private readonly Dictionary<(Guid AssetId, CadAssets.AssetSourceType AssetSource), int> _createdAssetDefinitions =
      new Dictionary<(Guid AssetId, CadAssets.AssetSourceType AssetSource), int>();

    public AssetRepositoryExecuteOperations(RhinoDoc document)
    {
      this._document = document;
      this._definitionNameCache = DefinitionNameCache.Create(document);
    }

    /// <summary>
    /// Executes the given top level create operation.
    /// </summary>
    public void ExecuteTopLevel(TopLevelCreateOperation createOperation)
    {
      var documentScaling = AssetRepository.DocumentScaling(this._document);
      var transformation =
        AssetRepository.ToRhinoSpace(createOperation.Operation.Transformation, documentScaling, documentScaling);

      var assetDefinition = createOperation.Operation.Asset;
      var assetId = (assetDefinition.Id, assetDefinition.AssetSource);

      var definitionId = this.GetAssetDefinitionIndex(assetId, assetDefinition);

      var objectAttributes = new ObjectAttributes();
      WriteParametricOptions(createOperation, objectAttributes);

      // The result of AddInstanceObject is not checked here, so a failed add raises no error.
      this._document.Objects.AddInstanceObject(definitionId, transformation, objectAttributes);
    }

    /// <summary>
    /// Executes the given top level delete operation.
    /// </summary>
    public void ExecuteTopLevel(TopLevelDeleteOperation deleteOperation)
    {
      if (!this._document.Objects.Delete(deleteOperation.ObjectToDelete))
      {
        throw new InvalidOperationException($"Asset {deleteOperation.ObjectToDelete} could not be deleted.");
      }
    }

    /// <summary>
    /// Executes the given top level modify operation.
    /// </summary>
    public void ExecuteTopLevel(TopLevelModifyOperation modifyOperation)
    {
      this.ModifyObjectTransform(modifyOperation.TransformationDelta, modifyOperation.ObjectToModify);

      this.ModifyObjectParamentricOptions(modifyOperation.ObjectToModify, modifyOperation.ParametricOptionsData);
    }

    /// <summary>
    /// Gets the Rhino index of an asset's definition, creates it if it doesn't already exist.
    /// </summary>
    private int GetAssetDefinitionIndex((Guid AssetId, CadAssets.AssetSourceType AssetSource) assetId, CadAssets.PlaceableAsset assetDefinition)
    {
      if (!this._createdAssetDefinitions.TryGetValue(assetId, out var result))
      {
        var definitionName = this._definitionNameCache.CreateUniqueName(assetDefinition.Name);
        result = EltadorAssetManager.CreateAssetDefinition(assetDefinition, definitionName, this._document);
        this._createdAssetDefinitions[assetId] = result;
      }

      return result;
    }

    /// <summary>
    /// Writes the parametric options in <paramref name="createOperation"/> to the Attributes by using <see cref="EltadorAssetManager.WriteParametricOptions(ObjectAttributes,string)"/>.
    /// </summary>
    /// <exception cref="InvalidOperationException">Thrown when writing the parametric options failed.</exception>
    private static void WriteParametricOptions(TopLevelCreateOperation createOperation, ObjectAttributes objectAttributes)
    {
      if (!EltadorAssetManager.WriteParametricOptions(objectAttributes, createOperation.Operation.ParametricOptionsData))
      {
        throw new InvalidOperationException("ParametricOptionsData of " + createOperation.Operation.Asset.Name + " could not be set.");
      }
    }

    /// <summary>
    /// Applies <paramref name="transformationDelta"/> to <paramref name="objectToModify"/>'s InstanceTransform.
    /// </summary>
    private void ModifyObjectTransform(dmat4 transformationDelta, InstanceObject objectToModify)
    {
      // Objects.Transform returns Guid.Empty on failure. The true argument replaces the original
      // object.
      if (this._document.Objects.Transform(objectToModify, transformationDelta.ToTransform(), true) == Guid.Empty)
      {
        throw new InvalidOperationException($"Asset {objectToModify} could not be transformed.");
      }
    }

    /// <summary>
    /// Replaces the ObjectAttributes Value of the objectToModify with the new parametricOptionsData.
    /// </summary>
    /// <exception cref="InvalidOperationException">Thrown when the parametric options or the attributes could not be modified.</exception>
    private void ModifyObjectParamentricOptions(InstanceObject objectToModify, string parametricOptionsData)
    {
      // The attributes are duplicated because the object's own attributes must not be edited in
      // place. The changes take effect through ModifyAttributes.
      var newAttributes = objectToModify.Attributes.Duplicate();

      if (!EltadorAssetManager.WriteParametricOptions(newAttributes, parametricOptionsData))
      {
        throw new InvalidOperationException($"Asset {objectToModify}'s ParametricOptionsData could not be modified.");
      }

      if (!this._document.Objects.ModifyAttributes(objectToModify, newAttributes, true))
      {
        throw new InvalidOperationException($"Asset {objectToModify}'s Attributes could not be modified.");
      }
    }
  }
}
