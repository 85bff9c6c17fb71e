using System.Collections.Generic;
using System.Linq;
using Eltador.SiteContext.DataTypes;
using GlmSharp;
using NetTopologySuite.Geometries;
using OsmSharp;

namespace Eltador.SiteContext.OpenStreetMap
{
  public static partial class OsmGeoExtensions
  {
    /// <summary>
    /// Joins the outer and inner member ways of a multipolygon relation into rings, and each outer ring with the
    /// inner rings it contains into a polygon. Gives null when the members don't close into valid rings.
    /// </summary>
    public static Geometry GetPolygon(this Relation relation, IReadOnlyDictionary<long, dvec3> nodeMap, IReadOnlyDictionary<long, Way> wayMap)
    {
      if (!TryCombineCurves(relation.Members.Where(m => m.GetRole() == RelationRole.Outer), nodeMap, wayMap, out List<LinearRing> outerRings) ||
          !TryCombineCurves(relation.Members.Where(m => m.GetRole() == RelationRole.Inner), nodeMap, wayMap, out List<LinearRing> innerRings) ||
          outerRings.Count == 0)
        return null;

      Polygon[] polygons = outerRings.Select(outer =>
                                     {
                                       var shell = new Polygon(outer);
                                       LinearRing[] holes = innerRings.Where(inner => shell.Contains(inner)).ToArray();
                                       return new Polygon(outer, holes);
                                     })
                                     .ToArray();

      Geometry result = polygons.Length == 1 ? polygons[0] : new MultiPolygon(polygons);

      // As for ways, a zero buffer rebuilds invalid geometry, such as touching rings, into valid geometry.
      return result.IsValid ? result : result.Buffer(0.0);
    }
  }
}
