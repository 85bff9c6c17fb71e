/*
 * Turns OSM ways into site-model data: landmarks, grouped streets and buildings matched to
 * pseudo-3d data. Landmarks and streets are filtered from Ways in parallel. GetStreetData also
 * fills StreetLookup, which FindRelatedFeature reads, so it must run before that search.
 * ProcessBuildings gathers the buildings in a BuildingContext and runs matching passes in a fixed
 * order. BuildFeatureLinks links parent polygons to intersecting child parts, and also to relation
 * members when relations exist.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Eltador.Core;
using Eltador.SiteModels.DataTypes;
using Eltador.SiteModels.Elevation;
using GeoAPI.Geometries;
using GlmSharp;
using OsmSharp;

namespace Eltador.SiteModels.OpenStreetMap
{
    public partial class OpenStreetmapProvider
    {
        /// <summary>
        /// PLINQ without AsOrdered, so the landmark order need not follow Ways. Sites are checked
        /// after the landmark is built, because the check uses the built data.
        /// </summary>
        private IReadOnlyCollection<SiteModelPseudo3dData> GetLandmarks() => Ways.AsParallel()
            .Where(DemandLandmark)
            .Select(CreateLandmark)
            .Where(IsLandmarkInSite).ToArray();

        private SiteModelLandmarkData CreateLandmark(OsmSharp.Way x) =>
            new SiteModelLandmarkData
            {
                BuildingParts = new[]
                {
                    new BuildingPart
                    {
                        Silhouette = x.GetPolygon(nodeCoordinates),
                        WallHeight = DefaultBufferWidth
                    }
                },
                MetaData = new SiteModelLandmarkMetaData
                {
                    Id = x.GetId(),
                    Name = x.GetName(),
                    NameTranslations =
                        new SequenceEqualsDictionary<CultureInfo, string>(
                            x.GetNameTranslationData(culture)),
                    LandmarkType = x.GetLandmarkType()
                }
            };

        private IReadOnlyCollection<SiteModelPseudo3dData> GetStreetData()
        {
            // StreetLookup is filled even when streets are not selected, since FindRelatedFeature
            // uses it regardless.
            var StreetWays = Ways.AsParallel().Where(OsmGeoExtensions.IsStreet).ToArray();
            // Distinct comes first because ToDictionary throws on duplicate keys under the same
            // comparer.
            StreetLookup = StreetWays.Distinct(WayEqualityComparer.Default).ToDictionary(x => x, WayEqualityComparer.Default);

            if (!IsGeometrySelected(GeometrySelections.Streets))
                return new SiteModelPseudo3dData[0];

            // Only street groups whose path has at least two points are kept.
            return StreetWays.AsParallel().GroupBy(FindNamedStreet).Select(CreateStreetData)
                .Where(x => x.Path.Length >= 2)
                .ToArray();
        }

        // Silhouette of an individual way, cached in GeometryCache
        private IGeometry GetCachedGeometry(OsmSharp.Way x) => GeometryCache.GetOrAdd(x, GetWayPolygon);

        /// <summary>
        /// Breadth-first search over ways that share nodes, starting at startingWith. The stop test
        /// runs on each dequeued item, the start included. A street way that stops the search is
        /// replaced by its entry in StreetLookup, or null if it has none. Null is returned when the
        /// queue runs dry.
        /// </summary>
        private OsmSharp.OsmGeo FindRelatedFeature(
            OsmSharp.OsmGeo startingWith,
            Func<OsmSharp.OsmGeo, bool> followWhenChild,
            Func<OsmSharp.OsmGeo, bool> stopWhenChild)
        {
            var visits = new HashSet<OsmSharp.OsmGeo> {startingWith};
            var queue = new Queue<OsmSharp.OsmGeo>();
            queue.Enqueue(startingWith);

            while (queue.Any())
            {
                var candidate = queue.Dequeue();
                if (stopWhenChild(candidate))
                {
                    if (candidate is OsmSharp.Way way && way.IsStreet())
                        return StreetLookup.TryGetValue(way, out var street) ? street : null;
                    return candidate;
                }

                // visits.Add passes each feature only the first time it is seen. A feature
                // rejected by followWhenChild is still marked, so it is never tested again.
                foreach (var deeper in candidate.GetNodes(WaysById).SelectMany(GetWaysForNodeId).Where(visits.Add))
                    if (followWhenChild(deeper))
                        queue.Enqueue(deeper);
            }

            return null;
        }

        private IDictionary<OsmSharp.OsmGeo, OsmSharp.OsmGeo[]> BuildFeatureLinks(
            IReadOnlyCollection<OsmSharp.OsmGeo> children,
            IReadOnlyCollection<OsmSharp.OsmGeo> parents)
        {
            var cache = new BuildingCache
            {
                provider = this,
                PartsByParent = new ConcurrentDictionary<OsmGeo, OsmGeo[]>()
            };
            // Only parent polygons accepted by MatchesPolygon take part in the intersection pass.
            cache.Polygons = parents.AsParallel().Select(cache.BuildPolygon)
                .Where(cache.MatchesPolygon).ToArray();

            cache.Visited = new HashSet<OsmGeo>();

            Parallel.ForEach(children, cache.CacheIntersectingParts);

            // With no relations, the id maps are not built and only the intersection links are
            // returned.
            if (!relations.Any())
                return cache.PartsByParent;

            // ToDictionary throws if two children or two parents share an Id.
            cache.ObjectsById = children.ToDictionary(x => x.Id.RequireValue());
            cache.LookupById = parents.ToDictionary(x => x.Id.RequireValue());

            Parallel.ForEach(relations, cache.CacheBuildingRelation);

            return cache.PartsByParent;
        }

        private IEnumerable<SiteModelPseudo3dData> ProcessBuildings(IEnumerable<SiteModelPseudo3dData> x)
        {
            var context = new BuildingContext { Provider = this };
            // Only buildings with a WayId can be matched. If there are none, the input is returned
            // unchanged.
            context.BuildingsById = x.OfType<SiteModelBuildingData>().Where(y => y.MetaData.WayId.HasValue)
                .ToDictionary(y => y.MetaData.WayId.Value);

            if (!context.BuildingsById.Any())
                return x;

            context.Buildings = GroupById(x);
            // The order matters: the tile ids need the elevation grid, and the node lookup needs
            // the tile ids.
            context.Elevation = CreateElevationGrid();
            context.TileIdsByBuilding = MapElevationIndices(context.Elevation, context.BuildingsById.Values);
            context.NodesByBuilding = GetBuildingNodes(context.Elevation, context.TileIdsByBuilding);
            context.WaysByRef = GetWaysByOsmId();

            context.MoveBuildingsToPseudo3d(context.WithStreetMetaData);
            context.MoveBuildingsToPseudo3d(context.BuildMetaData);
            context.MoveBuildingsToPseudo3d(context.MatchBuildingByGeometry);

            // Street ways are indexed by tile only when buildings are still left for the
            // nearest-way pass.
            if (!context.BuildingsById.Any())
                return context.Buildings.Values;

            context.WaysByTile = new ConcurrentDictionary<int, OsmSharp.Way[]>();
            Parallel.ForEach(Ways.Where(OsmGeoExtensions.IsStreet), context.IndexWay);

            context.MoveBuildingsToPseudo3d(context.FindNearestWayBuilding);

            return context.Buildings.Values;
        }

        /// <summary>
        /// Keeps the last item for each Reference. For references 7, 7, 9, the second 7 and the 9
        /// remain.
        /// </summary>
        private static IDictionary<long, SiteModelPseudo3dData> GroupById(
            IEnumerable<SiteModelPseudo3dData> x) =>
            x.GroupBy(c => c.MetaData.Reference).ToDictionary(c => c.Key, c => c.Last());

        /// <summary>
        /// Each building maps to the distinct elevation indices touched by any of its parts'
        /// silhouettes.
        /// </summary>
        private static IReadOnlyDictionary<SiteModelBuildingData, int[]> MapElevationIndices(
            ElevationData positions, IEnumerable<SiteModelBuildingData> buildingData) =>
            buildingData.ToDictionary(c => c, c =>
                c.BuildingParts.SelectMany(k => GetIntersectedIndices(positions, k))
                    .Distinct().ToArray());

        /// <summary>
        /// Silhouette coordinates become dvec2 values from X and Y; only Item1 of the IntersectPath
        /// result is used.
        /// </summary>
        private static IEnumerable<int> GetIntersectedIndices(ElevationData positions,
            BuildingPart buildingPart) =>
            ElevationInterpolator.IntersectPath(positions,
                    buildingPart.Silhouette.Coordinates.Select(k => new dvec2(k.X, k.Y)))
                .Item1;
    }
}
