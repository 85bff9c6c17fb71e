/*
 * Lists ground surface materials in a serializable enum, with None as value 0 and the default.
 * Numbers follow declaration order, so inserting a member mid-list renumbers every later member
 * and changes what any stored number means.
 */
using System;

namespace Eltador.SiteModels.DataTypes {
    [Serializable]
    public enum SurfaceType {
        None,
        Acrylic,
        ArtificialTurf,
        Asphalt,
        Carpet,
        Chipseal,
        Clay,
        Cobblestone,
        Compacted,
        Concrete,
        ConcreteLanes,
        ConcretePlates,
        Dirt,
        Earth,
        FineGravel,
        Grass,
        GrassPaver,
        Gravel,
        Ground,
        Ice,
        Metal,
        MetalGrid,
        Mud,
        Paved,
        PavingStones,
        Pebblestone,
        Rock,
        Salt,
        Sand,
        Sett,
        Snow,
        SteppingStones,
        Tartan,
        UnhewnCobblestone,
        Unpaved,
        UserDefined,
        Wood,
        Woodchips
    }
}
