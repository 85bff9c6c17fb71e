using System;

namespace Eltador.SiteContext.DataTypes
{
    /// <summary> Values for the "highway" tag. Can be used to represent highways, streets, ways, roads and lanes. </summary>
    /// <see href="https://wiki.openstreetmap.org/wiki/Key:highway">Key:highway</see>
    /// <remarks>
    /// When changing this list, be sure to also change the list in C++ to match it!!
    /// </remarks>
    [Serializable]
    public enum HighwayType
    {
        /// <summary>
        /// None is zero, the value of an unset field. Members are numbered by position, so an
        /// insertion shifts all later values and must be mirrored in C++.
        /// </summary>
        None,
        Bridleway,
        BusGuideway,
        BusStop,
        Busway,
        Construction,
        Corridor,
        Crossing,
        Cycleway,
        Elevator,
        EmergencyAccessPoint,
        EmergencyBay,
        Escape,
        Footway,
        GiveWay,
        LivingStreet,
        Milestone,
        MiniRoundabout,
        Motorway,
        MotorwayJunction,
        MotorwayLink,
        PassingPlace,
        Path,
        Pedestrian,
        Platform,
        Primary,
        PrimaryLink,
        Proposed,
        Raceway,
        Residential,
        RestArea,
        Road,
        Secondary,
        SecondaryLink,
        Service,
        Services,
        SpeedCamera,
        Steps,
        Stop,
        StreetLamp,
        Tertiary,
        TertiaryLink,
        TollGantry,
        Track,
        TrafficMirror,
        TrafficSignals,
        Trailhead,
        Trunk,
        TrunkLink,
        TurningCircle,
        TurningLoop,
        Unclassified,
        /// <summary>
        /// User breaks the alphabetical order; members are appended here when existing numbers must
        /// not move.
        /// </summary>
        User,
    }
}
