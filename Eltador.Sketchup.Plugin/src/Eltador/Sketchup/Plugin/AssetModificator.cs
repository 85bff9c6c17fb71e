using System;
using System.Collections.Generic;
using System.Linq;
using Eltador.Cad.Assets;
using Eltador.Cad.FlatWorld;
using Eltador.Sketchup.Plugin.Export;
using Eltador.Sketchup.SketchupApi;
using Eltador.Sketchup.SketchupApi.Sketchup;
using GlmSharp;

namespace Eltador.Sketchup.Plugin
{
    /// <summary>
    /// Applies the renderer's create, modify and delete requests for placed assets to a model, as one
    /// undoable operation. There is one result per operation, in input order; a failing operation does not
    /// stop the ones after it.
    /// </summary>
    public class AssetModificator
    {
        /// <summary>
        /// The upper bound on the length of each basis column, which is the axis scale.
        /// </summary>
        public const double MaxScale = 10_000_000;

        private readonly IEltadorAssetManager _assetManager;
        private readonly ParametricOptionsSerializer _parametricOptionsSerializer;

        public AssetModificator(IEltadorAssetManager assetManager, ParametricOptionsSerializer parametricOptionsSerializer)
        {
            _assetManager = assetManager;
            _parametricOptionsSerializer = parametricOptionsSerializer;
        }

        public AssetOperationResult[] ExecuteAssetOperations(IModel model, IProgress<int> progress, FlatWorldContext worldContext,
            params ICadAssetOperation[] operations)
        {
            var results = new List<AssetOperationResult>();
            model.RunOperation(Eltador.Localization.Assets.Modification_ModifyAssets_Title, () =>
            {
                foreach (var operation in operations)
                {
                    try
                    {
                        Execute(model, operation, worldContext);
                        results.Add(AssetOperationResult.Success);
                    }
                    catch (Exception exception)
                    {
                        results.Add(AssetOperationResult.Exception(exception));
                    }

                    // Reports how many operations have been handled so far, not a percentage.
                    progress?.Report(results.Count);
                }
            });
            return results.ToArray();
        }

        private void Execute(IModel model, ICadAssetOperation operation, FlatWorldContext worldContext)
        {
            switch (operation)
            {
                case CreateOperation create:
                {
                    if (!_assetManager.TryGetAssetComponentDefinition(model, create.Asset, out var definition))
                    {
                        definition = _assetManager.CreateAssetComponentDefinition(model, create.Asset);
                    }

                    var instance = model.Entities.AddInstance(definition, ToSketchupTransformation(create.Transformation));
                    WriteParametricOptions(instance, create.ParametricOptionsData);
                    break;
                }
                case ModifyOperation modify:
                {
                    var instance = FindInstance(model, worldContext, modify.AssetInstanceId);
                    instance.Transformation = ToSketchupTransformation(modify.Transformation);
                    WriteParametricOptions(instance, modify.ParametricOptionsData);
                    break;
                }
                case DeleteOperation delete:
                {
                    var instance = FindInstance(model, worldContext, delete.AssetInstanceId);
                    var entities = instance.Parent is IComponentDefinition parent ? parent.Entities : model.Entities;
                    entities.EraseEntities(instance);
                    break;
                }
                default:
                    throw new ArgumentOutOfRangeException(nameof(operation));
            }
        }

        /// <summary>
        /// The host id is the id of the leaf of the mapped path; the cast throws if that is no SketchUp id.
        /// </summary>
        private static IComponentInstance FindInstance(IModel model, FlatWorldContext worldContext, FlatWorldContentInstanceId assetInstanceId)
        {
            var entityId = (EntityId)worldContext.ReverseMapInstanceId(assetInstanceId).PathFromRootToLeaf.Last().Id;
            return model.FindEntityById(entityId).OfType<IComponentInstance>().FirstOrDefault()
                   ?? throw new InvalidOperationException($"No asset instance {entityId} in the model");
        }

        private void WriteParametricOptions(IComponentInstance instance, string parametricOptionsData)
        {
            if (parametricOptionsData != null)
            {
                _parametricOptionsSerializer.WriteTo(instance, parametricOptionsData);
            }
        }

        /// <summary>
        /// The renderer's transformation is in its world (metres, y up) and of the asset's own geometry; an
        /// asset instance in the model is in inches, z up, and exported with the world conversion on both
        /// sides (see <see cref="EltadorAssetManager.GetTransformation"/>), so the inverse is applied here.
        /// </summary>
        private static dmat4 ToSketchupTransformation(dmat4 transformation)
        {
            if (transformation.Column0.xyz.Length > MaxScale ||
                transformation.Column1.xyz.Length > MaxScale ||
                transformation.Column2.xyz.Length > MaxScale)
            {
                throw new InvalidOperationException($"Requested scale exceeds the CADs scale factor limit of {MaxScale}\"");
            }

            return SketchupGeometryParser.WorldTransformationInverse * transformation * SketchupGeometryParser.WorldTransformation;
        }
    }
}
