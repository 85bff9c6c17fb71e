/*
 * A box given by its top-left and bottom-right points; width and height are spans in degrees, e.g.
 * longitudes 13.0 to 13.8 give a width of 0.8.
 */
using GlmSharp;
using Newtonsoft.Json;

namespace Eltador.SiteContext.Geocoding
{
    [Serializable]
    public struct GeocodingBounds
    {
        #region Fields & Properties

        public GeocodingPoint TopLeft { get; init; }

        public GeocodingPoint BottomRight { get; init; }

        public decimal Width => BottomRight.Longitude - TopLeft.Longitude;

        public decimal Height => TopLeft.Latitude - BottomRight.Latitude;

        #endregion

        #region Ctors

        public GeocodingBounds(GeocodingPoint topLeft, GeocodingPoint bottomRight)
        {
            TopLeft = topLeft;
            BottomRight = bottomRight;
        }

        #endregion
    }
}
