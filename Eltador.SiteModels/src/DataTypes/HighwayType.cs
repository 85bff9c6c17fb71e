using System;

namespace Eltador.SiteModels.DataTypes
{
    /// <summary>
    /// Describes the type of a highway.
    /// </summary>
    [Serializable]
    public enum HighwayType
    {
        /// <summary>
        /// An invalid highway type, either a difference between OpenStreetMaps and
        /// the specification or there is an error in the processing pipeline.
        /// </summary>
        None,

        /// <summary>
        /// A bridleway, a path intended for horse riders.
        /// </summary>
        Bridleway,

        /// <summary>
        /// A roadway designed for buses, sometimes bus-only but often designated as open to bicycles, taxis, etc. as well.
        /// </summary>
        BusGuideway,

        /// <summary>
        /// A location for buses to stop, the pole of a bus stop on a high capacity road without a platform.
        /// </summary>
        BusStop,

        /// <summary>
        /// A road dedicated for buses.
        /// </summary>
        Busway,

        /// <summary>
        /// A new road under construction.
        /// </summary>
        Construction,

        /// <summary>
        /// An indoor walkway.
        /// </summary>
        Corridor,

        /// <summary>
        /// A crossing of ways that are not limited to roads and footpaths.
        /// </summary>
        Crossing,

        /// <summary>
        /// A cycleway, often combined with pedestrian walkways in urban areas.
        /// </summary>
        Cycleway,

        /// <summary>
        /// An elevator (or lift) that provides access between floors or levels.
        /// </summary>
        Elevator,

        /// <summary>
        /// A public roadside phone that is connected to emergency services,
        /// usually the police or the roadside assistance service.
        /// </summary>
        EmergencyAccessPoint,

        /// <summary>
        /// A dedicated emergency stopping bay.
        /// </summary>
        EmergencyBay,

        /// <summary>
        /// A way of exiting a building used in case of emergency.
        /// </summary>
        Escape,

        /// <summary>
        /// A public footpath.
        /// </summary>
        Footway,

        /// <summary>
        /// Stop or slow down and allow any traffic on the main road to proceed.
        /// </summary>
        GiveWay,

        /// <summary>
        /// A street where pedestrians may venture anywhere and cars must be driven at walking speed.
        /// </summary>
        LivingStreet,

        /// <summary>
        /// An object that gives useful or historical information, typically on a (camino) pilgrimage route.
        /// </summary>
        Milestone,

        /// <summary>
        /// A very small traffic circle of 1.6 to 4.0 meters between the center and edge.
        /// </summary>
        MiniRoundabout,

        /// <summary>
        /// A highway designed to carry fast motor traffic.
        /// </summary>
        Motorway,

        /// <summary>
        /// A junction between a motorway and normal road.
        /// </summary>
        MotorwayJunction,

        /// <summary>
        /// A connecting road that leads to or from a motorway.
        /// </summary>
        MotorwayLink,

        /// <summary>
        /// A generically built passing place on a (single track) road.
        /// </summary>
        PassingPlace,

        /// <summary>
        /// A general access way (often used for walking or crossing).
        /// </summary>
        Path,

        /// <summary>
        /// A road that primarily may be used by foot traffic.
        /// </summary>
        Pedestrian,

        /// <summary>
        /// A platform at a bus stop or tram stop.
        /// </summary>
        Platform,

        /// <summary>
        /// A major highway in a country's system of numbered highways.
        /// </summary>
        Primary,

        /// <summary>
        /// A connecting road that contains less required features then Primary.
        /// </summary>
        PrimaryLink,

        /// <summary>
        /// A street or road that has not been constructed.
        /// </summary>
        Proposed,

        /// <summary>
        /// A roadway that is used for racing.
        /// </summary>
        Raceway,

        /// <summary>
        /// Any road that has at least one place of residence along it.
        /// </summary>
        Residential,

        /// <summary>
        /// A Motorway rest area.
        /// </summary>
        RestArea,

        /// <summary>
        /// A road where the mappers are not sure of the road type yet.
        /// </summary>
        Road,

        /// <summary>
        /// A major highway.
        /// </summary>
        Secondary,

        /// <summary>
        /// A connecting road that contains less required features then Secondary.
        /// </summary>
        SecondaryLink,

        /// <summary>
        /// A road for local access to (usually commercial) properties.
        /// </summary>
        Service,

        /// <summary>
        /// A highway interchange with motorway services.
        /// </summary>
        Services,

        /// <summary>
        /// A speed camera along a road that is actively recording traffic.
        /// </summary>
        SpeedCamera,

        /// <summary>
        /// A line determining the position of steps along this highway.
        /// </summary>
        Steps,

        /// <summary>
        /// Optionally stop and then give way to any traffic on the main road.
        /// </summary>
        Stop,

        /// <summary>
        /// A street lamp.
        /// </summary>
        StreetLamp,

        /// <summary>
        /// A road linking smaller settlements.
        /// </summary>
        Tertiary,

        /// <summary>
        /// A connecting road that contains less required features then Tertiary.
        /// </summary>
        TertiaryLink,

        /// <summary>
        /// A point on a road where one is required to pay a toll (check for physical toll buildings at this spot)
        /// </summary>
        TollGantry,

        /// <summary>
        /// A navigable path or track of 4m in width for multiple types of on-foot or off-road vehicle use.
        /// </summary>
        Track,

        /// <summary>
        /// A mirror or reflector placed to prevent road accidents, especially at junctions and around bends.
        /// </summary>
        TrafficMirror,

        /// <summary>
        /// Traffic signals, more commonly known as traffic lights, a system to move traffic through critical junctions.
        /// </summary>
        TrafficSignals,

        /// <summary>
        /// An end of a trail usually indicating a parking or accommodation area.
        /// </summary>
        Trailhead,

        /// <summary>
        /// A motor vehicle road that is not a Motorway.
        /// </summary>
        Trunk,

        /// <summary>
        /// A connecting road that contains less required features then Trunk.
        /// </summary>
        TrunkLink,

        /// <summary>
        /// A place in the road that widens out to allow a vehicle to turn around at the end of a cul-de-sac of 16m radius.
        /// </summary>
        TurningCircle,

        /// <summary>
        /// A turnaround at the end of a cul-de-sac.
        /// </summary>
        TurningLoop,

        /// <summary>
        /// A road that is dead end or a connecting road of unknown type.
        /// </summary>
        Unclassified,

        /// <summary>
        /// The parameters of a roadway.
        /// </summary>
        User
    }
}
