/*
 * Describes how an asset is scaled and can only be built through the three factories, because the
 * constructor is private; each factory sets the method tag and the per-axis factors.
 */
namespace Eltador.Sollavex.Plugin.Api.Marshaling
{
    public readonly struct AssetScalingData
    {
        public readonly ScaleMethod ScaleMethod;
        public readonly double SymmetricFactor;
        public readonly double AsymmetricX;
        public readonly double AsymmetricY;
        public readonly double AsymmetricZ;
        public readonly double Height;

        private AssetScalingData(ScaleMethod scaleMethod, double asymmetricX, double asymmetricY, double asymmetricZ)
        {
            ScaleMethod = scaleMethod;
            SymmetricFactor = asymmetricX;
            AsymmetricX = asymmetricX;
            AsymmetricY = asymmetricY;
            AsymmetricZ = asymmetricZ;
            Height = 0;
        }

        /// <summary>
        /// No scaling: every axis factor is 1, and Height is 0, as it is for every value the
        /// private constructor builds.
        /// </summary>
        public static AssetScalingData None => new(ScaleMethod.None, 1, 1, 1);

        /// <summary>
        /// Symmetric(2) gives SymmetricFactor 2 and also 2 on each of X, Y and Z.
        /// </summary>
        public static AssetScalingData Symmetric(double symmetricFactor) =>
            new(ScaleMethod.Symmetric, symmetricFactor, symmetricFactor, symmetricFactor);

        public static AssetScalingData Asymmetric(double asymmetricX, double asymmetricY, double asymmetricZ) =>
            new(ScaleMethod.Asymmetric, asymmetricX, asymmetricY, asymmetricZ);
    }
}
