using System;

namespace Eltador.SiteContext.DataTypes
{
    /// <remarks>
    /// When changing this list, be sure to also change the list in C++ to match it!!
    /// </remarks>
    [Serializable]
    public enum SurfaceType
    {
        /// <summary>
        /// None is zero. Members are numbered by position, so an insertion shifts every later
        /// value, UserDefined included, and must be mirrored in C++.
        /// </summary>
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
        Woodchips,
    }
}
