/*
 * Names the three OpenStreetMap element kinds: node, way and relation.
 */
using System;

namespace Eltador.SiteContext.Geocoding
{
    [Serializable]
    public enum GeocodingOsmType
    {
        Node,
        Way,
        Relation,
    }
}
