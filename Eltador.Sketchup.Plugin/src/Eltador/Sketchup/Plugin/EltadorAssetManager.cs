/*
 * Finds or builds SketchUp component definitions for placeable assets. A definition belongs to an
 * asset when its name begins with the asset name and its stored attributes carry the same id and
 * source. Creation writes those attributes, so a later lookup finds the new definition.
 */
using Eltador.Cad.Assets;
using Eltador.Sketchup.Plugin.Export;
using Eltador.Sketchup.SketchupApi.Sketchup;
using System;
using System.Linq;

namespace Eltador.Sketchup.Plugin
{
    public class EltadorAssetManager(AssetAttributeSerializer serializer) : IEltadorAssetManager
    {
        private readonly AssetAttributeSerializer _serializer = serializer;

        public bool TryGetAssetComponentDefinition(IModel model, PlaceableAsset asset, out IComponentDefinition componentDefinition)
        {
            // The name-prefix test runs first, so attributes are read only for likely candidates.
            // A longer name that begins with the asset name still goes on to the id and source
            // check.
            componentDefinition = model.Definitions().FirstOrDefault(d =>
            {
                if (!d.Name.StartsWith(asset.Name))
                {
                    return false;
                }

                var parsedAsset = _serializer.ReadFrom(d);

                if(parsedAsset == null)
                {
                    return false;
                }

                (Guid assetId, AssetSourceType assetSource) = parsedAsset.Value;

                return assetId == asset.Id && assetSource == asset.AssetSource;
            });

            return componentDefinition != null;
        }

        public IComponentDefinition CreateAssetComponentDefinition(IModel model, PlaceableAsset asset)
        {
            IComponentDefinition componentDefinition = model.CreateDefinition(asset.Name);
            var pointsInWorldspace = GetPointsInWorldspace(asset.Points);
            componentDefinition.Entities.ClearAndAddFaces(pointsInWorldspace, asset.TriangleIndices);
            _serializer.WriteTo(componentDefinition, asset);
            return componentDefinition;
        }

        public GlmSharp.dmat4 GetTransformation(GlmSharp.dmat4 baseTransformation)
        {
            return baseTransformation * SketchupGeometryParser.WorldTransformationInverse;
        }

        private GlmSharp.dvec3[] GetPointsInWorldspace(GlmSharp.vec3[] points)
        {
            // Swaps axes as (x, -z, y) and turns meters into inches. For example, (1, 2, 3)
            // becomes (1, -3, 2) / 0.0254, which is about (39.37, -118.11, 78.74).
            return points.Select(p => new GlmSharp.dvec3(p.x, -p.z, p.y) / 0.0254d).ToArray();
        }
    }
}
