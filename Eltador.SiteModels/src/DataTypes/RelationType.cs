using System;

namespace Eltador.SiteModels.DataTypes
{
    /// <summary>
    /// Describes the type of a relation of relevant site model elements.
    /// </summary>
    [Serializable]
    public enum RelationType
    {
        /// <summary>
        /// An invalid relation type, either a difference between OpenStreetMaps and
        /// the specification or there is an error in the processing pipeline.
        /// </summary>
        None,

        /// <summary>
        /// A relation describing an area made of one or more outlines, possibly with holes.
        /// </summary>
        Multipolygon,

        /// <summary>
        /// For modelling how to navigate a road, often generally includes the street name.
        /// </summary>
        Route,

        /// <summary>
        /// Used specifically to list all highway relations for a particular named road.
        /// </summary>
        Route_master,

        /// <summary>
        /// For turning restrictions and other rules.
        /// </summary>
        Restriction,

        /// <summary>
        /// Administrative border of a country, state, nature reserve or other entity.
        /// </summary>
        Boundary,

        /// <summary>
        /// The route of one public transport line or the stop not platforms used by the one public transport line.
        /// </summary>
        Public_transport,

        /// <summary>
        /// For collecting all traffic signal information.
        /// </summary>
        Destination_sign,

        /// <summary>
        /// A waterway.
        /// </summary>
        Waterway,

        /// <summary>
        /// Location and type of speed or traffic cameras.
        /// </summary>
        Enforcement,

        /// <summary>
        /// For mapping vertical connections between parts of the underground network.
        /// </summary>
        Connectivity,

        /// <summary>
        /// To be used on buildings with shops and other organizations that occupy ranges in a street.
        /// </summary>
        AssociatedStreet,

        /// <summary>
        /// For mapping many cycleways combined as part for a single cycle network.
        /// </summary>
        Superroute,

        /// <summary>
        /// For mapping a geographic location (e.g. campus, park).
        /// </summary>
        Site,

        /// <summary>
        /// Tying multiple routes together for a road, railway, canal, or other types of networks.
        /// </summary>
        Network,

        /// <summary>
        /// A relation describing a building and its parts.
        /// </summary>
        Building,

        /// <summary>
        /// A relation describing a street (typically a road, or an pedestrian only street or similar).
        /// </summary>
        Street,

        /// <summary>
        /// A relation describing the "area aspect" of a road or path passing above another road/path or railroad.
        /// </summary>
        Bridge,

        /// <summary>
        /// A relation describing the "area aspect" of a road or path passing below another road/path or railroad.
        /// </summary>
        Tunnel,

        /// <summary>
        /// Relations that have not been specified by OpenStreetMap but define custom behaviours.
        /// </summary>
        UserDefined
    }
}
