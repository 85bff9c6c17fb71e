using System;

namespace Eltador.SiteContext.DataTypes
{
    /// <remarks>
    /// When changing this list, be sure to also change the list in C++ to match it!!
    /// </remarks>
    [Serializable]
    public enum RoofMaterialType
    {
        /// <summary>
        /// None is zero. Members are numbered by position, so an insertion shifts later values and
        /// must be mirrored in C++.
        /// </summary>
        None,
        Asbestos,
        Asphalt,
        Bamboo,
        BananaLeaves,
        Concrete,
        Copper,
        Eternit,
        Glass,
        Grass,
        Gravel,
        Metal,
        MetalSheet,
        PalmLeaves,
        Plastic,
        RoofTiles,
        Slate,
        SolarPanels,
        Standstone,
        Stone,
        TarPaper,
        Thatch,
        Tin,
        Wood,
        Zinc,
    }
}
