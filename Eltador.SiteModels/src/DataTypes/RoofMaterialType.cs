/*
 * Lists roof covering materials as a serializable enum. None is declared first, so it has value 0
 * and is what an unset field holds.
 */
using System;

namespace Eltador.SiteModels.DataTypes {
    [Serializable]
    public enum RoofMaterialType {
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
        Zinc
    }
}
