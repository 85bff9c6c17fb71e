using System;

namespace Eltador.SiteContext.DataTypes
{
    /// <remarks>
    /// When changing this list, be sure to also change the list in C++ to match it!!
    /// </remarks>
    [Serializable]
    public enum RoofShape
    {
        /// <summary>
        /// There is no None member: Cone is zero, so an unset RoofShape reads as Cone.
        /// </summary>
        Cone,
        Conical,
        Crosspitched,
        Dome,
        Flat,
        Gabled,
        Gambrel,
        HalfHipped,
        Hipped,
        Mansard,
        Many,
        Onion,
        Pyramidal,
        Round,
        SawTooth,
        SideHipped,
        Skillion,
    }
}
