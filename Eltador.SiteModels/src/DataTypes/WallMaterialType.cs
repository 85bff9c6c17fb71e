/*
 * Lists wall materials in a serializable enum. None is value 0 and the default, and each later
 * member's number comes from its position in the list.
 */
using System;

namespace Eltador.SiteModels.DataTypes {
    [Serializable]
    public enum WallMaterialType {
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
        Wood
    }
}
