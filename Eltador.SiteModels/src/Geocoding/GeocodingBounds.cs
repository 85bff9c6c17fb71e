/*
 * Describes a geographic rectangle by its top-left and bottom-right points, derives its extent in
 * degrees, and converts it to a WPF Rect through the points' explicit Point conversion.
 */
using System;
using System.Windows;

namespace Eltador.SiteModels.Geocoding
{
    [Serializable]
    public struct GeocodingBounds
    {
        private GeocodingPoint _topLeft;
        private GeocodingPoint _bottomRight;

        public GeocodingBounds(GeocodingPoint topLeft, GeocodingPoint bottomRight) : this()
        {
            TopLeft = topLeft;
            BottomRight = bottomRight;
        }

        public GeocodingPoint TopLeft { get => _topLeft; set => _topLeft = value; }
        public GeocodingPoint BottomRight { get => _bottomRight; set => _bottomRight = value; }
        /// <summary>
        /// Example: top-left (lat 52, lon 4) and bottom-right (lat 51, lon 5) give Width 1 and
        /// Height 1. Swapped corners give negative values.
        /// </summary>
        public decimal Width => BottomRight.Longitude - TopLeft.Longitude;
        public decimal Height => TopLeft.Latitude - BottomRight.Latitude;

        public static explicit operator Rect(GeocodingBounds bounds) =>
            new Rect((Point)bounds.TopLeft, (Point)bounds.BottomRight);
    }
}
