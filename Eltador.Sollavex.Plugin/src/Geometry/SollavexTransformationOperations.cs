using System;
using Eltador.Sollavex.Plugin.Api.Marshaling;
using GlmSharp;

namespace Eltador.Sollavex.Plugin.Geometry
{
    /// <summary>
    /// Transformations of assets between Eltador and the host. An asset's geometry is in Eltador's
    /// local space (metres, Y up); the host places it in its own local space (millimetres, Z up),
    /// so every asset transform in the host carries the compensation between the two.
    /// </summary>
    public static class SollavexTransformationOperations
    {
        private const double ScaleTolerance = 1e-6;

        /// <summary>
        /// From an asset's Eltador local space into the host's local space.
        /// </summary>
        private static dmat4 AssetCompensation => SollavexSpace.WorldTransformationInverse;

        private static dmat4 AssetCompensationInverse => SollavexSpace.WorldTransformation;

        public static vec3 ApplyAssetPlacementCompensation(vec3 vertex)
        {
            var compensated = AssetCompensation * new dvec4(vertex.x, vertex.y, vertex.z, 1.0);
            return new vec3((float)compensated.x, (float)compensated.y, (float)compensated.z);
        }

        /// <summary>
        /// The transform of an asset object in the host, extended so it applies to the asset's
        /// Eltador geometry.
        /// </summary>
        public static dmat4 FromVwAssetSpaceToVwSpace(dmat4 vwAssetTransform) => vwAssetTransform * AssetCompensation;

        /// <summary>
        /// The host transform for an asset placed with the given Eltador world transform, its
        /// scaling split off: the host keeps scaling as a separate asset parameter.
        /// </summary>
        public static (dmat4 Transformation, AssetScalingData Scaling) FromEltadorSpaceToVwAssetSpaceWithDecomposedScaling(dmat4 eltadorTransform)
        {
            var vwTransform = SollavexSpace.WorldTransformationInverse * eltadorTransform * AssetCompensationInverse;

            var scaleX = vwTransform.Column0.xyz.Length;
            var scaleY = vwTransform.Column1.xyz.Length;
            var scaleZ = vwTransform.Column2.xyz.Length;

            var unscaled = vwTransform * dmat4.Scale(1.0 / scaleX, 1.0 / scaleY, 1.0 / scaleZ);

            return (unscaled, GetScalingData(scaleX, scaleY, scaleZ));
        }

        private static AssetScalingData GetScalingData(double x, double y, double z)
        {
            if (IsSame(x, 1.0) && IsSame(y, 1.0) && IsSame(z, 1.0))
            {
                return AssetScalingData.None;
            }

            if (IsSame(x, y) && IsSame(y, z))
            {
                return AssetScalingData.Symmetric(x);
            }

            return AssetScalingData.Asymmetric(x, y, z);
        }

        private static bool IsSame(double a, double b) => Math.Abs(a - b) <= ScaleTolerance;
    }
}
