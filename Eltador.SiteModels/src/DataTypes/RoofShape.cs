/*
 * Lists roof forms as a serializable enum. It has no None member, so an unset or default value
 * reads as Cone, which is value 0.
 */
using System;

namespace Eltador.SiteModels.DataTypes {
    [Serializable]
    public enum RoofShape {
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
        Skillion
    }
}
