/*
 * Builds an Overpass QL query that selects OpenStreetMap nodes, ways or relations, each optionally
 * filtered by a tag, and all optionally limited to one polygon area. Each IncludeGeometry call
 * records one statement, while SetBoundingBox stores a single area that is applied to every
 * statement when the query is rendered. Because nothing is rendered until the base class asks for
 * the query, both calls just need to come before GetUri. The rendered statements are unioned,
 * expanded down to their member elements, and output.
 */
using GlmSharp;
using OsmSharp;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace Eltador.SiteContext.OpenStreetMap
{
    public class OverpassGeometryUriBuilder : OverpassUriBuilderBase
    {
        /// <summary>
        /// Holds one element-type selector with its optional tag filter. The bounding box is not
        /// stored here; it is passed in each time the statement is rendered.
        /// </summary>
        private class QueryStatements
        {
            private readonly OsmGeoType _type;
            private readonly string _tagName;
            private readonly string _tagValue;

            public QueryStatements(OsmGeoType type, string tagName, string tagValue)
            {
                _type = type;
                _tagName = tagName;
                _tagValue = tagValue;
            }

            /// <summary>
            /// Joins the type, tag filter and area filter. For example, Way with tag "building" and
            /// no box gives way["building"]; and a null box leaves the statement without any area
            /// limit.
            /// </summary>
            public string GetStatement(BoundingBox? boundingBox)
            {
                var typeName = GetTypeName();

                var tagConstraint = string.Empty;
                // A tag value given without a tag name is dropped, since the value only appears
                // inside the tag constraint.
                if (_tagName != null)
                    tagConstraint = GetTagConstraint();

                var boundingBoxConstraint = string.Empty;
                if (boundingBox != null)
                    boundingBoxConstraint = GetBoundingBoxConstraint(boundingBox.Value);

                return typeName + tagConstraint + boundingBoxConstraint + ";";
            }

            private string GetTypeName()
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
                        // Any other OsmGeoType makes rendering of the whole query throw.
                        throw new System.NotSupportedException();
                }
            }

            private string GetTagConstraint()
            {
                // A null value gives a key-only filter such as ["name"], which matches any value;
                // otherwise the result is ["name"="value"].
                var tagValue = _tagValue != null ? $"=\"{_tagValue}\"" : string.Empty;
                return $"[\"{_tagName}\"{tagValue}]";
            }

            private string GetBoundingBoxConstraint(BoundingBox boundingBox)
            {
                var strings = new List<string>();
                foreach (dvec2 node in boundingBox.GetPolygonNodes())
                {
                    // Overpass poly filters take latitude-longitude pairs, so y is written before
                    // x.
                    strings.Add(ToInvariantString(node.y));
                    strings.Add(ToInvariantString(node.x));
                }
                return "(poly:\"" + string.Join(" ", strings) + "\")";
            }

            private static string ToInvariantString(double toBeConverted)
            {
                // Invariant culture keeps '.' as the decimal separator, because a comma from some
                // locales would break the space-separated coordinate list.
                return toBeConverted.ToString(CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// Statements render in insertion order; adding the same one twice renders it twice.
        /// </summary>
        private readonly IList<QueryStatements> _queryStatements = new List<QueryStatements>();
        private BoundingBox? _boundingBox;

        public void SetBoundingBox(BoundingBox boundingBox)
        {
            _boundingBox = boundingBox;
        }

        public void IncludeGeometry(OsmGeoType type, string tagName = null, string tagValue = null)
        {
            _queryStatements.Add(new QueryStatements(type, tagName, tagValue));
        }

        protected override string GetOverpassQuery()
        {
            var stringBuilder = new StringBuilder();

            // The union merges all statement results; with no statements it is empty.
            stringBuilder.Append("(");
            foreach (var queryStatements in _queryStatements)
            {
                var statement = queryStatements.GetStatement(_boundingBox);
                stringBuilder.Append(statement);
            }
            stringBuilder.Append(");");
            // Recurses down from the union result to add the nodes of ways and the members of
            // relations, which are needed to rebuild their geometry.
            stringBuilder.Append("(._;>;);");
            stringBuilder.Append("out;");

            return stringBuilder.ToString();
        }
    }
}
