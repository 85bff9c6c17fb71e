/*
 * Collects element filters and an optional bounding box, then renders them into one Overpass union
 * query. Each IncludeGeometry call adds a filter. The box is read only when GetOverpassQuery runs,
 * so SetBoundingBox may come before or after the filters, and the box applies to every one of
 * them. The base class's GetUri triggers the rendering.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using Eltador.Core.Base.Geometry;
using Eltador.Core.Base.Support.Extensions;
using OsmSharp;

namespace Eltador.SiteModels.OpenStreetMap
{
    public class OverpassGeometryUriBuilder : OverpassUriBuilderBase
    {
        /// <summary>
        /// Null means no spatial restriction, so statements are written without a poly clause.
        /// </summary>
        private BoundingBox? _searchRegion;

        /// <summary>
        /// Kept in insertion order, and duplicate filters are emitted twice; with no filters the
        /// union is empty, giving "[out:json]();out center;out;".
        /// </summary>
        private readonly IList<GeometryFilter> _requests = new List<GeometryFilter>();

        public OverpassGeometryUriBuilder()
        {

        }

        public void SetBoundingBox(BoundingBox boundingBox)
        {
            _searchRegion = boundingBox;
        }

        public void IncludeGeometry(OsmGeoType type, string tagName = null, string tagValue = null)
        {
            _requests.Add(new GeometryFilter(type, tagName, tagValue));
        }

        protected override string GetOverpassQuery()
        {
            var sb = new StringBuilder();
            // The parentheses group all filter statements into a single union result set.
            sb.Append("[out:json];(");

            foreach (var geoRequest in _requests)
            {
                sb.Append(geoRequest.BuildQuery(_searchRegion));
            }

            sb.Append(");");
            // The result set is printed twice: first with center points added for ways and
            // relations, then in plain form.
            sb.Append("out center;");
            sb.Append("out;");
            
            return sb.ToString();
        }

        private class GeometryFilter
        {
            private readonly OsmGeoType _type;
            private readonly string _tagName;
            private readonly string _tagValue;

            public GeometryFilter(OsmGeoType type, string tagName, string tagValue)
            {
                _type = type;
                _tagName = tagName;
                _tagValue = tagValue;
            }

            /// <summary>
            /// For example, Way with "building" and "yes" and no box renders as
            /// way["building"="yes"]; and with a null value as way["building"];.
            /// </summary>
            public string BuildQuery(BoundingBox? searchRegion)
            {
                string typeString = GetTypeString();
                string tagFilter = string.Empty;
                // When the tag name is null, any tag value is ignored and only the element type
                // (plus box) is used.
                if (_tagName != null)
                {
                    tagFilter = BuildTagFilter();
                }

                var bboxText = string.Empty;

                if (searchRegion != null)
                {
                    bboxText = BuildBoxCoordinate(searchRegion.Value);
                }

                return typeString + tagFilter + bboxText + ";";
            }

            private string GetTypeString()
            {
                switch (_type)
                {
                    case OsmGeoType.Node:
                        return "node";
                    case OsmGeoType.Way:
                        return "way";
                    case OsmGeoType.Relation:
                        return "rel";
                    default:
                        // An unsupported type throws only when the query is built, not when
                        // IncludeGeometry adds the filter.
                        throw new NotSupportedException();
                }
            }

            private string BuildTagFilter()
            {
                string valueFilter = _tagValue != null
                    ? "=\"" + _tagValue + "\""
                    : string.Empty;

                // The name and value are inserted verbatim between double quotes.
                return "[\"" + _tagName + "\"" + valueFilter + "]";
            }

            private string BuildBoxCoordinate(BoundingBox boundingBox)
            {
                var coords = new List<string>();
                // Each corner is written latitude first (y) then longitude (x), so every polygon
                // node adds two numbers to the poly filter's list.
                foreach (var point in boundingBox.GetPolygonNodes())
                {
                    coords.Add(ToCoordinate(point.y));
                    coords.Add(ToCoordinate(point.x));
                }

                // The result has the form (poly:"lat1 lon1 lat2 lon2 ...") with one pair per
                // polygon node.
                return "(poly:\"" + string.Join(" ", coords) + "\")";
            }

            /// <summary>
            /// Invariant culture keeps a dot decimal separator so the space-separated list splits
            /// correctly.
            /// </summary>
            private static string ToCoordinate(double value)
            {
                return value.ToString(CultureInfo.InvariantCulture);
            }
        }
    }
}
