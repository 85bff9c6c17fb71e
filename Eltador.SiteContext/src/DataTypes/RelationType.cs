/*
 * Holds the values of a relation's "type" tag. None is the zero value, so a field that is never
 * assigned reads as None rather than as any real relation type.
 */
using System;

namespace Eltador.SiteContext.DataTypes
{
    /// <summary>
    /// Values for the "type" key/tag of a relation
    /// </summary>
    [Serializable]
    public enum RelationType
    {
        None,
        Multipolygon,
        Route,
        Route_master,
        Restriction,
        Boundary,
        Public_transport,
        Destination_sign,
        Waterway,
        Enforcement,
        Connectivity,
        AssociatedStreet,
        Superroute,
        Site,
        Network,
        Building,
        Street,
        Bridge,
        Tunnel,
        UserDefined,
    }
}
