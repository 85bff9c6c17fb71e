/*
 * Names the three OpenStreetMap element kinds, with Node as value 0 and the default.
 */
using System;

namespace Eltador.SiteModels.Geocoding
{
    [Serializable]
    public enum GeocodingOsmType
    {
        Node,
        Way,
        Relation,
    }
}
