using System;

namespace Eltador.Materials
{
    /// <summary>
    /// Serializable, so stored values depend on member order; append new members at the end rather
    /// than inserting or reordering.
    /// </summary>
    [Serializable]
    public enum EltadorMaterialType
    {
        DEFAULT,
        GRASS,
        WATER,
        FOLIAGE,
        CLEARCOAT,
        CARPET,
        SELF_ILLUMINATED
    }

    /// <summary>
    /// Upper limits applied to material parameters.
    /// </summary>
    public static class MaterialConstraints
    {
        /// <summary>
        /// Emissive strength ceiling of 100000; larger inputs are expected to be capped at this
        /// value.
        /// </summary>
        public const float MaxEmissiveStrength = 100000.0f;

		// Managed by Tools Team. Don't edit.
		public const float MaxTransparentOpacity = 0.9499f;

		// we scalse the bump amount by this factor
		public const double BumpAmountScale = 10.0;
	}
}
