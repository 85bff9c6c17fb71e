using System;

namespace Eltador.Sketchup.Plugin.Export;

/// <summary>
/// In Sketchup we have the following typed materials:
/// @link https://ref.sketchup.com/sketchup/Sketchup/MaterialType.html#CONSTANTS_summary
/// </summary>
[Serializable]
public enum SerializedMaterialType
{
    /// <summary>
    /// Persisted by numeric value, so reordering members changes how stored materials read back.
    /// </summary>
    GENERIC = 0,

    GRASS,

    WATER,

    FOLIAGE,

    CLEARCOAT,

    CARPET,

    /// <summary>
    /// SELF_ILLUMINATED is not an actual Sketchup MaterialType.
    /// </summary>
    SELF_ILLUMINATED,
}
