using System;

namespace Eltador.Sketchup.Plugin.Export;

/// <summary>
/// Persisted by numeric value, so members must keep their order and new ones go at the end.
/// </summary>
[Serializable]
public enum SerializedBumpMapKind
{
    /// <summary>
    /// No bumpmap/weightmap has been set (equivalent of null)
    /// </summary>
    UNDEFINED = 0,

    /// <summary>
    /// The order is t_old (bump) -> eltador uses same order
    /// </summary>
    BUMP,

    /// <summary>
    /// The order is t_new (norm) -> eltador uses same order
    /// </summary>
    NORMAL,

    /// <summary>
    /// The order is t_disp (displacement) -> eltador uses same order
    /// </summary>
    DISPLACEMENT,
}
