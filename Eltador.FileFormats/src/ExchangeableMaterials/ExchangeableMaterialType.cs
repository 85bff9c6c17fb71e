/*
 * Material kinds with fixed numeric values, where DEFAULT is 0.
 */
using System;

namespace Eltador.FileFormats.ExchangeableMaterials;

[Serializable]
public enum ExchangeableMaterialType
{
    DEFAULT = 0,
    GRASS = 1,
    WATER = 2,
    FOLIAGE = 3,
    CLEARCOAT = 4,
    GLASS = 5
}
