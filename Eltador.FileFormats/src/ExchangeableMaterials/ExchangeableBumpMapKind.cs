using System;
namespace Eltador.FileFormats.ExchangeableMaterials;

/// <summary>
/// Defines how the bump map texture values should be interpreted.
/// </summary>
[Serializable]
public enum ExchangeableBumpMapKind
{
    /// <summary>
    /// UNSET
    /// </summary>
    UNDEFINED = 0,
    /// <summary>
    /// HEIGHT_MAP
    /// </summary>
    HEIGHT_MAP = 1,
    /// <summary>
    /// NORMAL_MAP
    /// </summary>
    NORMAL_MAP = 2,
    /// <summary>
    /// DISPLACEMENT_MAP
    /// </summary>
    DISPLACEMENT_MAP = 3,
};
