using System;

namespace Eltador.SiteContext.DataTypes
{
    /// <remarks>
    /// When changing this list, be sure to also change the list in C++ to match it!!
    /// </remarks>
    [Serializable]
    public enum WallMaterialType
    {
        /// <summary>
        /// None is zero. Members are numbered by position, so an insertion shifts later values and
        /// must be mirrored in C++.
        /// </summary>
        None,
        Adobe,
        Bamboo,
        Brick,
        CementBlock,
        Clay,
        Concrete,
        Copper,
        Glass,
        Limestone,
        Loam,
        Marble,
        Metal,
        Metalplates,
        Mirror,
        Mud,
        Plaster,
        Plastic,
        RammedEarth,
        Reed,
        Sandstone,
        Slate,
        SolarPanels,
        Steel,
        Stone,
        Tiles,
        TimberFraming,
        Tin,
        Tyres,
        Vinyl,
        Wood,
    }
}
