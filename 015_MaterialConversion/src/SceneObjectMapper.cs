/*
 * Turns asset objects into scene instances paired with their object definitions, and converts
 * matrices and points into another coordinate system. MapObject builds the definition first and
 * then the instance that refers to it, with both sharing the symbol's Id.
 */
using System.Collections.Generic;
using System.Linq;
using GlmSharp;

namespace MaterialConversion
{
    public class SceneObjectMapper : IGeometryTransformer
    {
        public IEnumerable<SceneInstance> FilterItems(
            IReadOnlyCollection<AssetObject> symbols)
        {
            // Every input is mapped and none is dropped; Select is deferred, so the mapping runs
            // only when the result is enumerated, and runs again on each enumeration.
            return symbols.Select(x => MapObject(x));
        }

        public dmat4 TransformMatrix(dmat4 plugToIdTransform)
        {
            return GetTransformSwitchCoordinateSystem(plugToIdTransform);
        }

        internal static SceneInstance MapObject(
            AssetObject symbol)
        {
            var definition = CreateObjectDefinition(symbol);
            return CreateRenderObject(symbol, definition);
        }

        internal static SceneInstance CreateRenderObject(
            AssetObject symbol,
            ObjectDefinition definition)
        {
            return new SceneInstance
            {
                Id = new IValue(symbol.Id),
                IsLayerVisible = true,
                IsVisible = symbol.IsVisible,
                Material = IValue.Empty,
                Transformation = GetTransformSwitchCoordinateSystem(symbol.Transform),
                Definition = definition,
            };
        }

        private static dmat4 GetTransformSwitchCoordinateSystem(dmat4 plugToIdTransform)
        {
            // The coordinate-system matrix sits on the right, and swapping the operands would give
            // a different matrix because matrix products do not commute.
            return plugToIdTransform * CoordinateSystem.SceneToWorldTransform;
        }

        internal static ObjectDefinition CreateObjectDefinition(
            AssetObject symbol)
        {
            return new ObjectDefinition
            {
                Id = new IValue(symbol.Id),
                Content = new AssetContent(symbol.AssetId, symbol.SourceType),
            };
        }

        public vec3[] TransformPoints(vec3[] position)
        {
            return position
                .Select(x => (vec3)(CoordinateSystem.SceneToWorldTransform
                              * new dvec4((dvec3)x, 1)).xyz)
                .ToArray();
        }
    }
}
