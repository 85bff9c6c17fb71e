/*
 * Downloads map data for the configured bounding box, parses it as OSM XML, and turns building
 * ways and multipolygon relations into pseudo 3d site model entries. The public entry method runs
 * a fixed sequence. It fetches the elements and splits them into ways and relations, then queries
 * a default language around the configured location, then indexes node coordinates and way
 * endpoints, and finally builds the entries. Each step stores its result in instance fields that
 * later steps read, so the private builders depend on that order, and an instance keeps the state
 * of its last import. Alongside the entries, the build records in two lookup fields which OSM
 * geometries belong to each entry id.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Eltador.SiteModels.DataTypes;
using GlmSharp;
using GeoAPI.Geometries;
using NetTopologySuite.Geometries;
using OsmSharp;
using OsmSharp.Streams;
using System.Threading;
using Support;

namespace Eltador.SiteModels.OpenStreetMap
{
    /// <summary>
    /// A wrapper for the openstreetmap api that imports site model instances as pseudo 3d data (polygon and pseudo height)
    /// </summary>
    public partial class OpenStreetmapProvider
    {
        private const double DefaultBufferWidth = 2.5;

        private const double DefaultSimplifyTolerance = 0.8;

        private readonly HttpDataProvider httpProvider;

        private readonly MapImportConfiguration configuration;

        private readonly ILogger logger;

        private CancellationToken cancellationToken;

        private int geometryCount;

        /// <summary>
        /// Every element of the last download; Ways and relations are filtered copies of it.
        /// </summary>
        private OsmGeo[] osmGeos;

        private IGeometry boundaryGeometry;

        private IReadOnlyCollection<Way> Ways;

        private IReadOnlyCollection<Relation> relations;

        /// <summary>
        /// Maps a node id to its coordinate, holding only nodes that some way references.
        /// </summary>
        private IReadOnlyDictionary<long, dvec3> nodeCoordinates;

        /// <summary>
        /// Keyed only by the first and last node id of each way, so interior nodes of a way never
        /// appear as keys.
        /// </summary>
        private IReadOnlyDictionary<long, HashSet<Way>> waysByNodeId;

        private IReadOnlyDictionary<long, Way> WaysById;

        /// <summary>
        /// Maps an entry id to the geometries behind it; geometryIds below is the reverse lookup
        /// from geometry to entry id.
        /// </summary>
        private IReadOnlyDictionary<long, OsmGeo[]> geometriesById;

        private IReadOnlyDictionary<OsmGeo, long> geometryIds;

        private CultureInfo culture = default!;

        private Dictionary<Way, Way>? StreetLookup = default!;

        private readonly ConcurrentDictionary<Way, IGeometry> GeometryCache = new ConcurrentDictionary<Way, IGeometry>();

        /// <summary>
        /// Initializes a new <see cref="OpenStreetmapProvider"/>.
        /// </summary>
        /// <param name="httpProvider">A http provider.</param>
        /// <param name="mapImportConfiguration"><see cref="MapImportConfiguration"/>.</param>
        /// <param name="logger">An <see cref="ILogger"/>.</param>
        public OpenStreetmapProvider(
            HttpDataProvider httpProvider,
            MapImportConfiguration mapImportConfiguration,
            ILogger logger)
        {
            this.httpProvider = httpProvider;
            configuration = mapImportConfiguration;
            this.logger = logger;
        }

        /// <summary>
        /// True only when every bit of the given selection is also set in the configured selection.
        /// </summary>
        private bool IsGeometrySelected(GeometrySelections geometry)
            => configuration.GeometrySelection.HasFlag(geometry);

        /// <summary>
        /// Gets a list of <see cref="SiteModelPseudo3dData"/>.
        /// </summary>
#pragma warning disable CA1801 // Remove unused parameter
        public async Task<List<SiteModelPseudo3dData>> GetSiteModelInstancesAsync(CancellationToken cancellationToken)
#pragma warning restore CA1801 // Remove unused parameter
        {
#pragma warning disable CA1303 // Do not pass literals as localized parameters
            logger.Debug($"Downloading openstreetmap data for location:" +
                $" {nameof(configuration.Location)}: {configuration.Location.Latitude};" +
                $"{configuration.Location.Longitude}, {nameof(configuration.BoundingBox)}:" +
                $" {configuration.BoundingBox.North}; {configuration.BoundingBox.East};" +
                $" {configuration.BoundingBox.South}; {configuration.BoundingBox.West} ", LogType.Info);

            // Ways and relations must be filled here, because BuildNodeCoordinates and
            // BuildWayLookup read Ways and BuildPseudo3dData reads both.
            osmGeos = FetchOsmGeometries();
            Ways = osmGeos.OfType<Way>().ToArray();
            relations = osmGeos.OfType<Relation>().ToArray();

            logger.Debug($"Downloaded {osmGeos.Length} map data items.", LogType.Info);

            culture = DetectDefaultLanguage();
            geometryCount = -1;

            logger.Debug($"Found {osmGeos.Length} nodes, ways and relations in the data file.", LogType.Info);
            logger.Debug($"Detected {culture} as default language for location...", LogType.Info);

            // nodeCoordinates must exist before BuildPseudo3dData, which passes it to every
            // CreatePseudo3dData call.
            nodeCoordinates = BuildNodeCoordinates();
            waysByNodeId = BuildWayLookup();
            var allPseudo3dData = BuildPseudo3dData();

            logger.Debug($"Converted {allPseudo3dData.Count} map entries to pseudo 3d data.", LogType.Info);
            return allPseudo3dData.ToList();
#pragma warning restore CA1303 // Do not pass literals as localized parameters
        }

        private OsmGeo[] FetchOsmGeometries()
        {
            var uri = BuildOverpassGeometryUri(configuration);
            var httpRequestMessage = new HttpRequestMessage(HttpMethod.Get, uri);
            // Blocks on the response and then on its content stream, and the caller materialises
            // the whole parsed stream as an array.
            var source = new XmlOsmStreamSource(SendRequestAsync(httpRequestMessage).Result.Content.ReadAsStreamAsync().Result);
            return source.ToArray();
        }

        private static Uri BuildOverpassGeometryUri(MapImportConfiguration config)
        {
            var uriBuilder = new OverpassGeometryUriBuilder();
            uriBuilder.SetBoundingBox(config.BoundingBox);
            var geometrySelections = config.GeometrySelection;
            // With no selection flag set, the query carries only the bounding box.
            if (geometrySelections.HasFlag(GeometrySelections.Buildings))
            {
                uriBuilder.IncludeGeometry(OsmGeoType.Way, StringTable.ReadStringAt(73), null);
                uriBuilder.IncludeGeometry(OsmGeoType.Way, StringTable.ReadStringAt(90), null);
                uriBuilder.IncludeGeometry(OsmGeoType.Node, StringTable.ReadStringAt(117), null);
                uriBuilder.IncludeGeometry(OsmGeoType.Relation, StringTable.ReadStringAt(150), StringTable.ReadStringAt(73));
                uriBuilder.IncludeGeometry(OsmGeoType.Relation, StringTable.ReadStringAt(150), StringTable.ReadStringAt(159));
                uriBuilder.IncludeGeometry(OsmGeoType.Relation, StringTable.ReadStringAt(150), StringTable.ReadStringAt(184));
            }

            // This entry is added once when Buildings, Streets or both are selected, so it is
            // never duplicated.
            if (geometrySelections.HasFlag(GeometrySelections.Buildings) || geometrySelections.HasFlag(GeometrySelections.Streets))
            {
                uriBuilder.IncludeGeometry(OsmGeoType.Way, StringTable.ReadStringAt(217), null);
            }

            if (geometrySelections.HasFlag(GeometrySelections.Landmarks))
            {
                uriBuilder.IncludeGeometry(OsmGeoType.Way, StringTable.ReadStringAt(232), null);
                uriBuilder.IncludeGeometry(OsmGeoType.Way, StringTable.ReadStringAt(247), null);
                uriBuilder.IncludeGeometry(OsmGeoType.Way, StringTable.ReadStringAt(272), null);
                uriBuilder.IncludeGeometry(OsmGeoType.Way, StringTable.ReadStringAt(289), null);
            }

            return uriBuilder.GetUri();
        }

        private CultureInfo DetectDefaultLanguage()
        {
            var url = new OverpassDefaultLanguageUriBuilder(configuration.Location);
            var uri = url.GetUri();
            var httpRequestMessage = new HttpRequestMessage(HttpMethod.Get, uri);
            var source = new XmlOsmStreamSource(SendRequestAsync(httpRequestMessage).Result.Content.ReadAsStreamAsync().Result);
            // Elements are sorted by their name tag in descending order, which puts elements
            // without a name last, and the first language tag that parses wins; the result is null
            // when none parse.
            return source.ToArray()
                .Select(_ => (languageString: _.Tags.GetValueOrDefault("default:language"), nameString: _.Tags.GetValueOrDefault("name")))
                .OrderByDescending(_ => _.nameString)
                .Select(_ => ParseCulture(_.languageString))
                .FirstOrDefault(_ => _ is not null);
        }

        private static CultureInfo? ParseCulture(string? cultureString)
        {
            // The success flag is discarded; the caller skips null results instead.
            _ = CultureCodes.TryFromName(cultureString, out var cultureInfo);
            return cultureInfo;
        }

        private IReadOnlyDictionary<long, dvec3> BuildNodeCoordinates()
        {
            // Holds node ids that any way references, so nodes used only by relations or standing
            // alone are left out.
            var validOsmGeoIds = new HashSet<long>(
                Ways.SelectMany(_ => _.Nodes));

            // In each vector x holds the latitude and y the longitude, and z is fixed at 0.
            var nodesById = osmGeos.OfType<Node>()
                .AsParallel()
#pragma warning disable CA1062 // Validate arguments of public methods
                .Where(_ => _.Latitude is not null && _.Longitude is not null && validOsmGeoIds.Contains(_.Id.Value))
#pragma warning restore CA1062 // Validate arguments of public methods
                .ToDictionaryParallel(_ => _.Id!.Value, _ => new dvec3(_.Latitude!.Value, _.Longitude!.Value, 0.0D));

            return nodesById;
        }

        private IReadOnlyDictionary<long, HashSet<Way>> BuildWayLookup()
        {
            var nodeIdToWay = new ConcurrentDictionary<long, Way[]>();

            var result = Parallel.ForEach(Ways, _ =>
            {
#pragma warning disable CA1062 // Validate arguments of public methods
                // First and Last expect every way to have at least one node. A closed way, whose
                // first and last node match, is added twice under one key, and the HashSet built
                // below keeps it once.
                var key = _.Nodes.First();
                var value = _.Nodes.Last();
                // AddOrUpdate can run the update delegate more than once when threads contend, so
                // the delegate builds a new array rather than changing the stored one.
                nodeIdToWay.AddOrUpdate(key, new Way[] { _ }, (_0, ways) => ways.Concat(new Way[] { _ }).ToArray());
                nodeIdToWay.AddOrUpdate(value, new Way[] { _ }, (_0, ways) => ways.Concat(new Way[] { _ }).ToArray());
#pragma warning restore CA1062 // Validate arguments of public methods
            });

            return nodeIdToWay
                .ToDictionary(_ => _.Key, _ => new HashSet<Way>(_.Value));
        }

        private IReadOnlyCollection<SiteModelPseudo3dData> BuildPseudo3dData()
        {
            // Ways and multipolygon relations are pooled, elements for which IsArea holds are
            // dropped, and the rest is split into buildings and building parts; one element can
            // land in both arrays.
            var multiPolygonRelations = relations.Where(_ => _.IsMultipolygon());
            var taggedGeoData = ((IEnumerable<OsmGeo>)Ways.AsParallel()).Concat(multiPolygonRelations)
                .Where(_ => !_.IsArea())
                .ToArray();
            var taggedWayData = taggedGeoData.AsParallel()
                .Where(_ => _.IsBuilding())
                .ToArray();
            var taggedPartData = taggedGeoData.AsParallel()
                .Where(_ => _.IsBuildingPart())
                .ToArray();

            // Maps a building to its linked parts. Its keys also decide below which parents may
            // keep a shared part.
            var wayWithParts = BuildFeatureLinks(taggedWayData, taggedPartData);
            var parentsById = new ConcurrentDictionary<long, OsmGeo[]>();

            // Entries for which CreatePseudo3dData returns null are left out, so the count logged
            // afterwards can be lower than the number of buildings. Each entry records its
            // geometries under its id: the building parts linked to it, else the building itself.
            var pseudo3dData = taggedWayData.AsParallel().Select(osmGeo =>
            {
                // taggedWayData holds only buildings, so the flag passed here is true on every
                // call.
                var data = osmGeo.CreatePseudo3dData(nodeCoordinates, osmGeo.IsBuilding(), boundaryGeometry, culture);
                if (data is not null)
                    parentsById[data.Id] = wayWithParts.TryGetValue(osmGeo, out var parts) ? parts : new[] { osmGeo };
                return data;
            }).Where(_ => _ is not null).ToArray();

            // ReadOnlyDictionary wraps parentsById rather than copying it.
            geometriesById = new ReadOnlyDictionary<long, OsmGeo[]>(parentsById);

            // This query is lazy and is enumerated again by each step that uses it below.
            var parentIdAndOsmGeoTuples = parentsById
                .SelectMany(_ => _.Value.Select(_0 => (key: _.Key, value: _0)));

            // Pairs whose geometry is tagged both as a building and as a building part; with none,
            // every pair goes unfiltered into geometryIds.
            var buildingPartTuples = parentIdAndOsmGeoTuples.AsParallel()
                .Where(_ => _.value.IsBuilding() && _.value.IsBuildingPart()).ToList();

            if (buildingPartTuples.Any())
            {
                // Geometries listed under more than one entry id.
                var sharedOsmGeos = parentIdAndOsmGeoTuples
                    .GroupBy(_ => _.value).AsParallel()
                    .Where(_ => _.Count() > 1)
                    .Select(_ => _.Key).ToList();

                // Example: parentsById is {10: [P], 20: [P]} and the ids of buildings with parts
                // are {10}. P is shared, so 20 is filtered out and geometryIds becomes {P: 10}.
                var parentIdsToKeep = new HashSet<long>(
                    wayWithParts.Keys.Select(_ => _.Id!.Value));

                var parentIdsToFilter = buildingPartTuples
                    .Where(_ => sharedOsmGeos.Contains(_.value) && !parentIdsToKeep.Contains(_.key))
                    .Select(_ => _.key).Distinct().ToList();

                if (parentIdsToFilter.Any())
                {
                    // Every pair of a filtered parent is dropped, not only the pair holding the
                    // shared part.
                    parentIdAndOsmGeoTuples = parentIdAndOsmGeoTuples.AsParallel()
                        .Where(_ => !parentIdsToFilter.Contains(_.key));
                }
            }

            // ToDictionary throws ArgumentException if a geometry still appears under two ids, as
            // when two kept parents share one part.
            geometryIds = parentIdAndOsmGeoTuples.ToDictionary(_ => _.value, _ => _.key);

            return pseudo3dData;
        }
    }
}
