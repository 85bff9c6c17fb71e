using System;

namespace Eltador.Materials
{
    /// <summary>
    ///     material type enum definition
    /// </summary>
    [Serializable]
    public enum EltadorMaterialType
    {
        /// <summary>
        /// Members take implicit values 0 to 5 in order; reordering changes serialized values.
        /// </summary>
        DEFAULT,
        GRASS,
        WATER,
        FOLIAGE,
        CLEARCOAT,
        CARPET
    }
}
