/*
 * Downloads OpenStreetMap elements for a configured bounding box through an Overpass query and
 * turns them into building, landmark and street records, with positions relative to the box
 * center. GetSiteContextInstancesAsync is the single entry point. It loads the data and builds
 * shared maps of node positions, node-to-way links and ways by id, then runs building, landmark
 * and street extraction in parallel. Building extraction also fills the building-source maps and
 * street extraction fills the primary-street lookup. ConnectBuildingsToStreets reads both
 * afterwards to give buildings without an address street one, trying relations, address nodes,
 * node-graph walks and a nearest-street search.
 */
using System.Collections.Concurrent;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Net.Http.Json;
using Eltador.SiteContext.DataTypes;
using Eltador.SiteContext.Elevation;
using Eltador.SiteContext.Extensions;
using Eltador.SiteContext.OpenStreetMap;
using GlmSharp;
using NetTopologySuite;
using NetTopologySuite.Geometries;
using Newtonsoft.Json.Linq;
using OsmSharp;
using OsmSharp.Streams;
using SkiaSharp;
using System.Threading.Tasks;
using System.Net.Http.Headers;
using System.Collections;
using Eltador.Network;

namespace Eltador.SiteContext.OpenStreetMap;

/// <summary>
/// An instance can run only once, because every intermediate result is kept in fields. The three
/// extraction methods run concurrently, and each writes only its own fields: GetBuildingData sets
/// the building-source maps and GetStreetData sets the primary-street lookup. They only read the
/// maps filled earlier, so those maps must be complete before the tasks start.
/// </summary>
public class OpenStreetmapProvider
{
    // Properties
    private bool ShouldImport(GeometrySelections geometrySelection) => _mapImportConfiguration.GeometrySelection.HasFlag(geometrySelection);
    /// <summary>
    /// Caches each street's polygon so that GetStreetData and the nearest-street pass in
    /// ConnectBuildingsToStreets compute a way's geometry once, even when both run or several
    /// threads ask for the same way.
    /// </summary>
    private readonly ConcurrentDictionary<Way, Geometry> _streetGeometry = new();

    /// <summary>
    /// Fixed wall height given to the single part of a landmark that is not modelled as a building,
    /// since such ways carry no height tags that are read here.
    /// </summary>
    private const double LandmarkHeight = 2.5;
    /// <summary>
    /// If the building parts cover less than this fraction of the outer outline, the parts are
    /// replaced by the outline. For example, parts totalling 60 against an outline of 100 give 0.6
    /// &lt; 0.8, so the outline is used.
    /// </summary>
    private const double BuildingPartMinimumArea = 0.8;

    private readonly IHttpProvider _httpProvider;
    private readonly MapImportConfiguration _mapImportConfiguration;
    private readonly ILogger _logger;

    /// <summary>
    /// Stored once at start so the synchronous download helpers, which run inside Task.Run, can
    /// pass it on to every HTTP request.
    /// </summary>
    private CancellationToken _cancellationToken;

    /// <summary>
    /// Guard flag for single use, swapped atomically in GetSiteContextInstancesAsync.
    /// </summary>
    private bool _started;

    /// <summary>
    /// Every element returned by the Overpass query, in stream order; the way, relation and node
    /// maps below are all derived from it.
    /// </summary>
    private OsmGeo[] _source;
    private Geometry _importBounds;
    private IReadOnlyCollection<Way> _ways;
    private IReadOnlyCollection<Relation> _relations;
    /// <summary>
    /// Node id to position relative to the bounding-box center. It holds only nodes used by a way
    /// plus every address node, so lookups for other nodes fail.
    /// </summary>
    private IReadOnlyDictionary<long, dvec3> _nodePositionMap;
    /// <summary>
    /// Node id to every loaded way that passes through it; NodeGraphSearch uses it to step from one
    /// way to its neighbours.
    /// </summary>
    private IReadOnlyDictionary<long, HashSet<Way>> _nodeWaysMap;
    private IReadOnlyDictionary<long, Way> _wayMap;

    /// <summary>
    /// Building data id to the geometries the building was built from: its parts when it has any,
    /// otherwise the building itself. Landmark records are never entered here.
    /// </summary>
    private IReadOnlyDictionary<long, OsmGeo[]> _buildingSources;
    /// <summary>
    /// Inverse of _buildingSources: each source geometry points back to the id of the building that
    /// uses it.
    /// </summary>
    private IReadOnlyDictionary<OsmGeo, long> _reverseBuildingSources;
    /// <summary>
    /// May be null when no boundary around the location yields a recognised language.
    /// </summary>
    private CultureInfo _defaultLanguage;

    /// <summary>
    /// Maps every street to the first street of the same name, through WayNameComparer, so that
    /// same-named ways resolve to one representative.
    /// </summary>
    private Dictionary<Way, Way> _primaryStreetLookup;

    // Constructors
    public OpenStreetmapProvider(IHttpProvider httpProvider, MapImportConfiguration mapImportConfiguration, ILogger logger)
    {
        // The constructor only stores dependencies; no request is made until
        // GetSiteContextInstancesAsync.
        _httpProvider = httpProvider;
        _mapImportConfiguration = mapImportConfiguration;
        _logger = logger;
    }

    // Methods
    public async Task<List<SiteContextPseudo3dData>> GetSiteContextInstancesAsync(CancellationToken cancellationToken)
    {
        // Interlocked.Exchange returns the old value, so only the first call sees false; any later
        // or concurrent call throws instead of overwriting the shared fields.
        if (Interlocked.Exchange(ref _started, true)) throw new InvalidOperationException("Provider has already been started.");

        _cancellationToken = cancellationToken;

        // The language lookup is an independent HTTP request, so it is started first and only
        // awaited after the main data and maps are ready.
        Task<CultureInfo> locationLanguageTask = Task.Run(GetDefaultLocationLanguage);

        // LoadPseudo3dData blocks on its HTTP calls, so it is pushed onto the thread pool here
        // rather than run on the caller's thread.
        _source = await Task.Run(LoadPseudo3dData).ConfigureAwait(false);
        _importBounds = _mapImportConfiguration.BoundingBox.GetPolygon();
        _ways = _source.OfType<Way>().ToList();
        _relations = _source.OfType<Relation>().ToList();

        // The node-position and node-ways maps both read _ways, so they are created only after
        // _ways is assigned; the extraction tasks later need all of them.
        _nodePositionMap = await Task.Run(CreateNodePositionMap).ConfigureAwait(false);
        _nodeWaysMap = await Task.Run(CreateNodeWaysMap).ConfigureAwait(false);
        // Keyed by way id; this throws if two ways share an id, and the null-forgiving Id access
        // assumes every loaded way has one.
        _wayMap = _ways.ToDictionary(way => way.Id!.Value);

        // Awaited before extraction because building, landmark and street records all build name
        // translations from the default language.
        _defaultLanguage = await locationLanguageTask.ConfigureAwait(false);

        // First we create and filter all building relevant geometry and assign the data to buildings
        Task<IReadOnlyCollection<SiteContextPseudo3dData>> getBuildingDataTask = Task.Run(GetBuildingData);
        // The three tasks run concurrently, each returning an empty collection when its selection
        // flag is off. Landmark extraction has no such flag check and relies on the query to
        // supply matching ways.
        Task<IReadOnlyCollection<SiteContextPseudo3dData>> getLandmarkDataTask = Task.Run(GetLandmarkData);
        Task<IReadOnlyCollection<SiteContextPseudo3dData>> getStreetDataTask = Task.Run(GetStreetData);
        
        // Results are flattened lazily in building, street, landmark order;
        // ConnectBuildingsToStreets enumerates the sequence several times.
        IEnumerable<SiteContextPseudo3dData> data = (await Task.WhenAll(getBuildingDataTask, getStreetDataTask, getLandmarkDataTask).ConfigureAwait(false)).SelectMany(s => s);

        // Runs only after all three tasks have finished, because it needs the building-source maps
        // and the primary-street lookup those tasks fill.
        data = ConnectBuildingsToStreets(data);

        return data.ToList();
    }

    private OsmGeo[] LoadPseudo3dData()
    {
        // One Overpass request covers all selected geometry kinds, so a single download feeds
        // every extraction step.
        Uri requestUri = ConstructQueryUri(_mapImportConfiguration);

        using HttpRequestMessage request = new(HttpMethod.Get, requestUri);
        using HttpResponseMessage response = SendAndVerifyResponseAsync(request).GetAwaiter().GetResult();
        using Stream stream = response.Content.ReadAsStreamAsync().GetAwaiter().GetResult();

        // The stream is read to the end into an array before the response and stream are disposed
        // by the using statements.
        return new XmlOsmStreamSource(stream).ToArray();
    }

    private static Uri ConstructQueryUri(MapImportConfiguration mapImportConfiguration)
    {
        OverpassGeometryUriBuilder builder = new();
        builder.SetBoundingBox(mapImportConfiguration.BoundingBox);

        GeometrySelections selections = mapImportConfiguration.GeometrySelection;
        // Building selection also requests address nodes and building, multipolygon and
        // associatedStreet relations, because the street-linking passes in
        // ConnectBuildingsToStreets rely on them.
        if (selections.HasFlag(GeometrySelections.Buildings))
        {
            builder.IncludeGeometry(OsmGeoType.Way, "building");
            builder.IncludeGeometry(OsmGeoType.Way, "building:part");
            builder.IncludeGeometry(OsmGeoType.Node, "addr:housenumber");

            builder.IncludeGeometry(OsmGeoType.Relation, "type", "building");
            builder.IncludeGeometry(OsmGeoType.Relation, "type", "multipolygon");
            builder.IncludeGeometry(OsmGeoType.Relation, "type", "associatedStreet");
        }

        // Highways are requested whenever buildings are, even without the street flag, because
        // buildings are linked to streets through the node graph.
        if (selections.HasFlag(GeometrySelections.Buildings) || selections.HasFlag(GeometrySelections.Streets))
        {
            builder.IncludeGeometry(OsmGeoType.Way, "highway");
        }

        // Ways carrying any of these tags become landmark candidates in GetLandmarkData, or in
        // GetBuildingData when they are buildings too.
        if (selections.HasFlag(GeometrySelections.Landmarks))
        {
            builder.IncludeGeometry(OsmGeoType.Way, "amenity");
            builder.IncludeGeometry(OsmGeoType.Way, "artwork_type");
            builder.IncludeGeometry(OsmGeoType.Way, "historic");
            builder.IncludeGeometry(OsmGeoType.Way, "memorial");
        }

        return builder.GetUri();
    }

    private CultureInfo GetDefaultLocationLanguage()
    {
        OverpassDefaultLanguageUriBuilder builder = new(_mapImportConfiguration.Location);
        Uri requestUri = builder.GetUri();

        using HttpRequestMessage request = new(HttpMethod.Get, requestUri);
        using HttpResponseMessage response = SendAndVerifyResponseAsync(request).GetAwaiter().GetResult();
        using Stream stream = response.Content.ReadAsStreamAsync().GetAwaiter().GetResult();

        // Each returned element is reduced to its admin_level and default_language tags and
        // ordered descending by the admin_level text. The first language that resolves to a
        // culture wins; the result is null when none resolves.
        return new XmlOsmStreamSource(stream).ToArray()
                                             .Select(geo =>
                                             {
                                                 string adminLevel = geo.GetTagValue("admin_level");
                                                 string defaultLanguage = geo.GetTagValue("default_language");
                                                 return (AdminLevel: adminLevel, DefaultLanguage: defaultLanguage);
                                             })
                                             .OrderByDescending(t => t.AdminLevel)
                                             .Select(t => GetCultureInfoOrDefault(t.DefaultLanguage))
                                             .FirstOrDefault(c => c is not null)!;
    }

    /// <summary>
    /// Returns whatever the helper wrote to the out value and ignores its success flag; the caller
    /// then skips null results.
    /// </summary>
    private static CultureInfo GetCultureInfoOrDefault(string language)
    {
        CultureInfoHelper.TryGetCultureInfo(language, out CultureInfo culture);
        return culture;
    }

    private IReadOnlyDictionary<long, dvec3> CreateNodePositionMap()
    {
        // Collects every node id referenced by any way so only those nodes, plus address nodes,
        // get positions; the set is only read during the parallel filter.
        HashSet<long> nodeIds = [.. _ways.SelectMany(b => b.Nodes)];
        return _source.OfType<Node>()
                      .AsParallel()
                      .Where(n => n.IsAddressNode() || nodeIds.Contains(n.Id!.Value))
                      .ToDictionaryParallel(n => n.Id!.Value,
                                            n => n.GetRelativePositionTo(_mapImportConfiguration.BoundingBox.Center));
    }

    /// <summary>
    /// For example, a closed way with nodes [1, 2, 3, 1] is appended to node 1's array twice; the
    /// HashSet in the return collapses such repeats.
    /// </summary>
    private IReadOnlyDictionary<long, HashSet<Way>> CreateNodeWaysMap()
    {
        // A concurrent dictionary is required because many ways append to the same node's array
        // from different threads.
        ConcurrentDictionary<long, Way[]> nodeWays = [];
        Parallel.ForEach(_ways,
                         way =>
                         {
                             foreach (long nodeId in way.Nodes)
                                 nodeWays.CreateOrExtendArray(nodeId, way);
                         });

        return nodeWays.ToDictionary(kvp => kvp.Key, kvp => new HashSet<Way>(kvp.Value));
    }

    private IReadOnlyCollection<SiteContextPseudo3dData> GetBuildingData()
    {
        // When buildings are not imported, the building-source maps stay null;
        // ConnectBuildingsToStreets then finds no building data and returns before reading them.
        if (!ShouldImport(GeometrySelections.Buildings))
            return [];

        IEnumerable<Relation> multiPolygons = _relations.Where(OsmGeoExtensions.IsMultipolygon);
        // Both ways and multipolygon relations can be buildings or parts; anything tagged
        // underground is dropped before classification.
        OsmGeo[] waysAndRelations = _ways.AsParallel().Concat<OsmGeo>(multiPolygons).Where(w => !w.IsUnderground()).ToArray();

        OsmGeo[] buildings = waysAndRelations.AsParallel().Where(w => w.IsBuilding()).ToArray();
        OsmGeo[] buildingParts = waysAndRelations.AsParallel().Where(w => w.IsBuildingPart()).ToArray();

        // The map goes from each chosen building to the parts assigned to it, either by
        // containment or by building relations.
        IDictionary<OsmGeo, OsmGeo[]> buildingPartMap = GetBuildingPartMap(buildings, buildingParts);
        ConcurrentDictionary<long, OsmGeo[]> buildingSources = [];

        // Single out composite buildings
        // Buildings that are also building parts of another building are removed from the buildings array
        OsmGeo[] buildingPartsOfBuildingsThatAreBuildings = buildingPartMap.Values?.SelectMany(x => x)?.Where(p => p.IsBuilding() && p.IsBuildingPart())?.ToArray() ?? Array.Empty<OsmGeo>();
        // Composite buildings: a geometry that is a building and also a part of another building
        // is removed from the top-level list, so it appears only inside its container and not
        // twice.
        buildings = buildings.Where(b => !buildingPartsOfBuildingsThatAreBuildings.Contains(b)).ToArray();

        // Each building yields at most one record, built from its visible parts. Buildings with no
        // visible geometry become null and are filtered out.
        SiteContextPseudo3dData[] buildingData = buildings.AsParallel()
                                                          .Select<OsmGeo, SiteContextPseudo3dData>(building =>
                                                          {
                                                              List<BuildingPart> resultingBuildingParts = [];

                                                              // innerGeos stays null when the building has no
                                                              // assigned parts; later steps rely on that to fall
                                                              // back to the building itself.
                                                              if (buildingPartMap.TryGetValue(building, out OsmGeo[] innerGeos))
                                                              {
                                                                  foreach (OsmGeo geo in innerGeos)
                                                                      AddGeometry(geo);

                                                                  // Fix for lost outer geometry
                                                                  Geometry outerPoly = building.GetPolygon(_nodePositionMap, _wayMap);
                                                                  // The coverage check applies only when none of the
                                                                  // parts is a building of its own. In that case a
                                                                  // sparse set of parts would leave gaps in the
                                                                  // outline, so the outline is used instead.
                                                                  if (!innerGeos.Any(OsmGeoExtensions.IsBuilding))
                                                                  {
                                                                      // Sums the silhouettes that passed the visibility
                                                                      // and height checks and divides by the outline area;
                                                                      // landmark-as-building outlines keep their parts
                                                                      // regardless of coverage.
                                                                      if (resultingBuildingParts.Sum(p => p.Silhouette.Area) / outerPoly.Area < BuildingPartMinimumArea && !building.IsLandmarkAsBuilding())
                                                                      {
                                                                          resultingBuildingParts.Clear();
                                                                          AddGeometry(building, outerPoly);
                                                                      }
                                                                  }
                                                              }
                                                              else
                                                              {
                                                                  // A building without parts becomes a single part
                                                                  // from its own polygon.
                                                                  AddGeometry(building);
                                                              }

                                                              // Everything was invisible or had inconsistent
                                                              // heights, so no record is produced.
                                                              if (!resultingBuildingParts.Any())
                                                                  return null;

                                                              // A landmark tag on the building or on any of its
                                                              // parts turns the whole record into landmark data.
                                                              // The building still supplies id, name and
                                                              // translations; the tagged element supplies the
                                                              // landmark type.
                                                              OsmGeo source = building.IsLandmark() ? building : innerGeos?.FirstOrDefault(s => s.IsLandmark());
                                                              if (source is not null)
                                                              {
                                                                  return new SiteContextLandmarkData
                                                                  {
                                                                      MetaData = new SiteContextLandmarkMetaData
                                                                      {
                                                                          Id = building.GetId(),
                                                                          Name = building.GetName(),
                                                                          NameTranslations = new SequenceEqualsDictionary<CultureInfo, string>(building.GetNameTranslationData(_defaultLanguage)),
                                                                          LandmarkType = source.GetLandmarkType()
                                                                      },
                                                                      BuildingParts = resultingBuildingParts
                                                                  };
                                                              }
                                                              else
                                                              {
                                                                  SiteContextBuildingData data = new()
                                                                  {
                                                                      MetaData = new SiteContextBuildingMetaData
                                                                      {
                                                                          Id = building.GetId(),
                                                                          City = building.GetTagValue("addr:city"),
                                                                          Country = building.GetTagValue("addr:country"),
                                                                          HouseNumber = building.GetTagValue("addr:housenumber"),
                                                                          PostCode = building.GetTagValue("addr:postcode"),
                                                                          Street = building.GetTagValue("addr:street"),
                                                                          BuildingType = building.GetEnumTagValue<BuildingType>("building"),
                                                                          Name = building.GetName(),
                                                                          NameTranslations = new SequenceEqualsDictionary<CultureInfo, string>(building.GetNameTranslationData(_defaultLanguage))
                                                                      },
                                                                      BuildingParts = resultingBuildingParts
                                                                  };

                                                                  // Only building records are registered as sources;
                                                                  // buildings with parts list the parts, not the
                                                                  // outline, which is what the reverse map and the
                                                                  // node-graph entry point use.
                                                                  buildingSources[data.Id] = innerGeos ?? [building];

                                                                  return data;
                                                              }

                                                              // Local helper closed over the current building and
                                                              // its part list; the optional polygon lets the
                                                              // coverage check reuse the outline it already
                                                              // computed.
                                                              void AddGeometry(OsmGeo geo, Geometry polygon = null)
                                                              {
                                                                  polygon ??= geo.GetPolygon(_nodePositionMap, _wayMap);

                                                                  if (!IsVisibleGeometry(polygon, geo.Id))
                                                                      return;

                                                                  // A null source means the element is the building
                                                                  // itself; for a part, the containing building is
                                                                  // passed so the height helpers can use it.
                                                                  OsmGeo buildingSource = geo == building ? null : building;

                                                                  double minimumHeight = geo.GetMinimumFacadeHeight(buildingSource);
                                                                  double height = geo.GetMaximumFacadeHeight(buildingSource);

                                                                  // Parts whose minimum height exceeds their top
                                                                  // height are logged and skipped instead of producing
                                                                  // an inverted wall.
                                                                  if (minimumHeight > height)
                                                                  {
                                                                      _logger.LogWarning($"Inconsistent height information for Way {geo.Id} or one of its building parts");
                                                                      return;
                                                                  }

                                                                  BuildingPart part = new()
                                                                  {
                                                                      Silhouette = polygon,
                                                                      WallMinimumHeight = minimumHeight,
                                                                      WallHeight = height,
                                                                      WallMaterialType = geo.GetEnumTagValue<WallMaterialType>("building:material"),
                                                                      WallColor = OpenStreetMapColorParser.GetBuildingColor(geo),
                                                                      RoofHeight = geo.GetRoofHeight(buildingSource),
                                                                      RoofMaterialType = geo.GetEnumTagValue<RoofMaterialType>("roof:material"),
                                                                      RoofColor = OpenStreetMapColorParser.GetRoofColor(geo),
                                                                      RoofShape = geo.GetEnumTagValue<RoofShape>("roof:shape")
                                                                  };
                                                                  resultingBuildingParts.Add(part);
                                                              }
                                                          })
                                                          .Where(data => data is not null)
                                                          .ToArray();

        // Published for ConnectBuildingsToStreets; the concurrent dictionary is complete here
        // because the parallel query was fully materialised by ToArray.
        _buildingSources = new ReadOnlyDictionary<long, OsmGeo[]>(buildingSources);

        // Find building parts that are also buildings

        IEnumerable<(long Id, OsmGeo Geo)> relations = _buildingSources.SelectMany(kvp => kvp.Value.Select(geo => (kvp.Key, geo)));
        // Pairs each building id with each of its sources and keeps those sources that are both
        // building and building part, the composite case.
        List<(long Id, OsmGeo Geo)> buildingsPartsThatAreBuildings = relations.AsParallel().Where(f => f.Geo.IsBuilding() && f.Geo.IsBuildingPart()).ToList();

        // Only in the composite case can one geometry be a source of several buildings, so the
        // duplicate filtering runs only then.
        if (buildingsPartsThatAreBuildings.Any())
        {
            // filter for sources that are referenced by more than one building
            List<OsmGeo> recurringBuildingSources = relations
                .GroupBy(g => g.Item2)
                .AsParallel()
                .Where(g => g.Count() > 1)
                .Select(g => g.Key)
                .ToList();

            // Ids of every building that received parts in GetBuildingPartMap, used to limit
            // removal to entries from such composite containers.
            HashSet<long> buildingIds = new(buildingPartMap.Keys.Select(bm => bm.Id!.Value));

            // Building ids whose part-building sources are shared with another building; all of
            // their pairs are removed from the reverse mapping.
            List<long> recurringBuildingPartBuildingIds = buildingsPartsThatAreBuildings
                .Where(b => recurringBuildingSources.Contains(b.Geo) && buildingIds.Contains(b.Id))
                .Select(b => b.Id)
                .Distinct()
                .ToList();

            if (recurringBuildingPartBuildingIds.Any())
            {
                // remove all entries of self referencing parts from relations
                relations = relations.AsParallel().Where(f => !recurringBuildingPartBuildingIds.Contains(f.Id));
            }
        }

        // Maps each source geometry back to its building id; every geometry must stay under a
        // single id at this point, as ToDictionary rejects duplicate keys.
        _reverseBuildingSources = relations.ToDictionary(t => t.Item2, t => t.Item1);

        return buildingData;
    }

    private IReadOnlyCollection<SiteContextPseudo3dData> GetLandmarkData()
    {
        // Only landmark ways that are neither buildings, building parts nor landmark-as-building
        // become standalone landmarks; building-shaped ones are handled in GetBuildingData.
        SiteContextLandmarkData[] landmarkData = _ways
            .AsParallel()
            .Where(w => w.IsLandmark() && !w.IsLandmarkAsBuilding() && !w.IsBuilding() && !w.IsBuildingPart())
            .Select(WayToLandmark)
            .Where(data => IsVisibleGeometry(data.BuildingParts[0].Silhouette, data.MetaData.Id))
            .ToArray();

        return landmarkData;
    }

    private SiteContextLandmarkData WayToLandmark(Way landmark)
    {
        // A landmark record has exactly one part, which is why the visibility filter in
        // GetLandmarkData reads BuildingParts[0].
        return new SiteContextLandmarkData
        {
            BuildingParts = new[]
            {
                new BuildingPart
                {
                    // Only the node map is passed, since a plain way's polygon comes from its own
                    // nodes.
                    Silhouette = landmark.GetPolygon(_nodePositionMap),
                    WallHeight = LandmarkHeight
                }
            },
            MetaData = new SiteContextLandmarkMetaData
            {
                Id = landmark.GetId(),
                Name = landmark.GetName(),
                NameTranslations = new SequenceEqualsDictionary<CultureInfo, string>(landmark.GetNameTranslationData(_defaultLanguage)),
                LandmarkType = landmark.GetLandmarkType()
            }
        };
    }

    private IReadOnlyCollection<SiteContextPseudo3dData> GetStreetData()
    {
        // Street ways are collected even when streets are not imported, because the primary lookup
        // built from them is also needed for linking buildings.
        Way[] streets = _ways.AsParallel().Where(OsmGeoExtensions.IsStreet).ToArray();
        // the first street found for each name becomes the primary street of that name
        _primaryStreetLookup = streets.Distinct(WayNameComparer.Default).ToDictionary(k => k, WayNameComparer.Default);

        // The check comes after the lookup is built, because NodeGraphSearch and
        // ResolveAssociatedStreets read _primaryStreetLookup when only buildings are imported.
        if (!ShouldImport(GeometrySelections.Streets))
            return [];

        // Each street is grouped under the nearest named street reachable through connected
        // streets, mapped to its primary. So unnamed connectors join a named street, and
        // same-named segments join one group. A group with a null key gets id 0 and an empty
        // translation set; groups whose parts are all underground or invisible are dropped.
        SiteContextStreetData[] streetData = streets.AsParallel()
                                                    .GroupBy(w => NodeGraphSearch(w, s => s.IsStreet(), n => n.HasName()))
                                                    .Select(streetGroup => new SiteContextStreetData
                                                    {
                                                        Parts = streetGroup.Where(w => !w.IsUnderground())
                                                                           .Select(s => (Street: s, Geometry: GetStreetPolygon(s)))
                                                                           .Where(t => IsVisibleGeometry(t.Geometry, t.Street.Id))
                                                                           .Select(t => new StreetPart
                                                                           {
                                                                               Geometry = t.Geometry,
                                                                               SurfaceType = t.Street.GetEnumTagValue<SurfaceType>("surface"),
                                                                               StreetType = t.Street.GetEnumTagValue<HighwayType>("highway"),
                                                                               Width = t.Street.GetWidth()
                                                                           })
                                                                           .ToArray(),
                                                        MetaData = new SiteContextStreetMetaData
                                                        {
                                                            Id = streetGroup.Key?.Id ?? 0,
                                                            Name = streetGroup.Key?.GetName(),
                                                            NameTranslations = streetGroup.Key is not null
                                                                ? new SequenceEqualsDictionary<CultureInfo, string>(
                                                                    streetGroup.Key.GetNameTranslationData(_defaultLanguage))
                                                                : new SequenceEqualsDictionary<CultureInfo, string>()
                                                        }
                                                    })
                                                    .Where(data => data.Parts.Any())
                                                    .ToArray();

        return streetData;
    }

    private Geometry GetStreetPolygon(Way street)
    {
        // GetOrAdd computes the polygon on first request and returns the cached one afterwards.
        return _streetGeometry.GetOrAdd(street, s => s.GetPolygon(_nodePositionMap));
    }

    /// <summary>
    /// Breadth-first search over ways that share nodes. searchFilter decides which neighbours are
    /// expanded, and resultFilter decides the match, which is tested on dequeue, so the start
    /// itself can match. Returns null when the reachable component has no match.
    /// </summary>
    private OsmGeo NodeGraphSearch(OsmGeo start, Func<OsmGeo, bool> searchFilter, Func<OsmGeo, bool> resultFilter)
    {
        // The start is marked visited so a neighbour step never re-enqueues it.
        HashSet<OsmGeo> visited = [start];
        Queue<OsmGeo> queue = new();
        queue.Enqueue(start);

        while (queue.Any())
        {
            OsmGeo current = queue.Dequeue();
            
            if (resultFilter(current))
            {
                // For a matched street the primary street of the same name is returned instead of
                // the matched way; TryGetValue failing yields null.
                if (current is Way way && way.IsStreet())
                {
                    // we don't necessarily know if the node we found in the node web
                    // is one of the "primary" streets, so we map the result to our lookup
                    _primaryStreetLookup.TryGetValue(way, out Way primary);
                    return primary;
                }

                return current;
            }

            // The indexer assumes every node of current is in _nodeWaysMap, which holds only nodes
            // of loaded ways.
            foreach (Way link in current.GetNodes(_wayMap).SelectMany(n => _nodeWaysMap[n]))
            {
                // Visited is updated even for filtered-out neighbours, so each way is tested once
                // per search.
                if (visited.Add(link) && searchFilter(link))
                    queue.Enqueue(link);
            }
        }

        return null;
    }
    /// <summary>
    /// Assigns parts to buildings in two ways: geometric containment and building relations. It
    /// then inverts the result so each building maps to its parts, with every part ending up under
    /// exactly one building.
    /// </summary>
    private IDictionary<OsmGeo, OsmGeo[]> GetBuildingPartMap(IReadOnlyCollection<OsmGeo> buildings, IReadOnlyCollection<OsmGeo> buildingParts)
    {
        ConcurrentDictionary<OsmGeo, OsmGeo[]> partBuildingsMap = [];
        (OsmGeo Building, Geometry Polygon)[] visibleBuildings = buildings
                                                                  .AsParallel()
                                                                  .Select(building => (Building: building, Polygon: building.GetPolygon(_nodePositionMap, _wayMap)))
                                                                  .Where(bp => IsVisibleGeometry(bp.Polygon, bp.Building.Id))
                                                                  .ToArray();

        // Parts with invisible geometry are skipped entirely; each remaining part records every
        // visible building whose polygon nearly contains it.
        Parallel.ForEach(buildingParts,
                         part =>
                         {
                             Geometry partPoly = part.GetPolygon(_nodePositionMap, _wayMap);
                             if (!IsVisibleGeometry(partPoly, part.Id))
                                 return;

                             // Landmark-as-building outlines accept a part at an overlap factor of
                             // 0.5, while other buildings require 0.99.
                             OsmGeo[] result = visibleBuildings.Where(b => b.Building.IsLandmarkAsBuilding() 
                                                                               ? b.Polygon.NearlyContains(partPoly, minimumAreaOverlapFactor: 0.5)
                                                                               : b.Polygon.NearlyContains(partPoly, minimumAreaOverlapFactor: 0.99))
                                                               .Select(b => b.Building)
                                                               .ToArray();
                             if (result.Any())
                                 partBuildingsMap.TryAdd(part, result);
                         });

        // Establish relations
        if (_relations.Any())
        {
            // Relation members refer to elements by id, so the buildings and parts are indexed by
            // id for lookup.
            Dictionary<long, OsmGeo> buildingLookup = buildings.ToDictionary(b => b.Id!.Value);
            Dictionary<long, OsmGeo> buildingPartLookup = buildingParts.ToDictionary(p => p.Id!.Value);

            Parallel.ForEach(_relations,
                             relation =>
                             {
                                 // Only relations tagged as building relations contribute; their
                                 // outline member identifies the building and part members are its
                                 // parts.
                                 if (relation.GetEnumTagValue<RelationType>("type") != RelationType.Building)
                                     return;

                                 RelationMember[] members = relation.Members;
                                 // FirstOrDefault gives 0 when no outline member exists, which the
                                 // next check treats as absent.
                                 long buildingId = members.Where(m => m.GetRole() == RelationRole.Outline).Select(m => m.Id).FirstOrDefault();
                                 if (buildingId == default)
                                     return;

                                 if (!buildingLookup.TryGetValue(buildingId, out OsmGeo building))
                                     return;

                                 // Part members that are not among the loaded parts are ignored.
                                 OsmGeo[] buildingPartIds = members.Where(m => m.GetRole() == RelationRole.Part).Select(m =>
                                    {
                                        buildingPartLookup.TryGetValue(m.Id, out OsmGeo bp);
                                        return bp;
                                    }).Where(p => p is not null)
                                    .ToArray();

                                 // Relation parts are merged with the containment result, so a
                                 // part can list several buildings; Distinct keeps each building
                                 // once.
                                 if (buildingPartIds.Any())
                                 {
                                     foreach (OsmGeo buildingPart in buildingPartIds)
                                         partBuildingsMap.AddOrUpdate(buildingPart, new[] { building }, (key, existing) => existing.Concat(new[] { building }).Distinct().ToArray());
                                 }
                             });
        }

        ConcurrentDictionary<OsmGeo, OsmGeo[]> normalBuildingPartMap = [];
        Parallel.ForEach(partBuildingsMap,
                         kvp =>
                         {
                             // A part held by one building goes to it. With several candidates,
                             // the lowest id that is not the part's own id wins: for part 7 held
                             // by buildings [12, 7, 5], the order 5, 7, 12 yields 5.
                             OsmGeo building = kvp.Value[0];
                             if (kvp.Value.Count() > 1)
                             {
                                 building = kvp.Value.OrderBy(b => b.Id).First(b => b.Id != kvp.Key.Id);
                             }

                             // Inverts part to building into building to parts; concurrent
                             // AddOrUpdate collects all parts of the same building.
                             normalBuildingPartMap.AddOrUpdate(building,
                                                               new[] { kvp.Key },
                                                               (key, existing) => existing.Concat(new[] { kvp.Key }).Distinct().ToArray());
                         });

        return normalBuildingPartMap;
    }

    /// <summary>
    /// Fills the street of building records that lack one, in four passes of decreasing precision.
    /// Each pass removes the buildings it resolved, so later passes only see the rest. Returns one
    /// record per id, with updated buildings replacing their originals.
    /// </summary>
    private IEnumerable<SiteContextPseudo3dData> ConnectBuildingsToStreets(IEnumerable<SiteContextPseudo3dData> data)
    {
        // Only building records with an empty street take part; ToDictionary assumes their ids are
        // unique.
        Dictionary<long, SiteContextBuildingData> buildingsWithoutStreets = data.OfType<SiteContextBuildingData>()
                                                                                .Where(b => string.IsNullOrEmpty(b.MetaData.Street))
                                                                                .ToDictionary(d => d.Id);

        // Don't continue if all buildings already have a street
        if (!buildingsWithoutStreets.Any())
            return data;

        // Here we ensure that there are no duplicate keys in input data
        IDictionary<long, SiteContextPseudo3dData> dataDictionary = ToCollisionFreeDictionary(data);

        // A coarse grid over the bounding box used to bucket buildings, address nodes and streets
        // by cell so that neighbours are found without comparing every pair.
        Elevation.ElevationData cellGrid = BuildCellGrid();

        // Get the cells of each building
        IReadOnlyDictionary<SiteContextBuildingData, int[]> buildingCells = CalculateBuildingCells(cellGrid, buildingsWithoutStreets.Values);

        // Get all address nodes and the mapped buildings and cells belonging to them
        IReadOnlyDictionary<SiteContextBuildingData, Node[]> buildingAddressNodes = CalculateBuildingAddressNodes(cellGrid, buildingCells);

        // Resolve all associated streets so streets can be connected to buildings
        IReadOnlyDictionary<(OsmGeoType GeoType, long Id), Way> associatedStreets = ResolveAssociatedStreets();

        // Try to connect the buildings with the associated streets
        FillBuildingsWithData(building =>
        {
            // Pass 1: buildings listed as house members of an associatedStreet relation, looked up
            // by way type and the building id, take that relation's street name.
            if (!associatedStreets.TryGetValue((OsmGeoType.Way, building.Id), out Way street))
                return null;

            return new SiteContextBuildingData
            {
                BuildingParts = building.BuildingParts,
                MetaData = building.MetaData with { Street = street.GetName() }
            };
        });

        // Try to find the associated streets in the buildings address nodes if none has been found
        FillBuildingsWithData(building =>
        {
            // Pass 2: only the first matching address node is considered.
            Node addressNode = buildingAddressNodes[building].FirstOrDefault();
            if (addressNode is null)
                return null;

            // Case 1: Node directly includes street data
            if (addressNode.HasTag("addr:street"))
            {
                // The node's address fields replace the building's city, country, house number and
                // postcode, so empty tags on the node can clear values the building had.
                return new SiteContextBuildingData
                {
                    BuildingParts = building.BuildingParts,
                    MetaData = building.MetaData with
                    {
                        City = addressNode.GetTagValue("addr:city"),
                        Country = addressNode.GetTagValue("addr:country"),
                        HouseNumber = addressNode.GetTagValue("addr:housenumber"),
                        PostCode = addressNode.GetTagValue("addr:postcode"),
                        Street = addressNode.GetTagValue("addr:street")
                    }
                };
            }

            // Case 2: Node is part of a relation containing Street data
            if (associatedStreets.TryGetValue((OsmGeoType.Node, addressNode.Id!.Value), out Way street))
            {
                // The node is a house member of an associatedStreet relation; only house number,
                // postcode and street are taken.
                return new SiteContextBuildingData
                {
                    BuildingParts = building.BuildingParts,
                    MetaData = building.MetaData with
                    {
                        HouseNumber = addressNode.GetTagValue("addr:housenumber"),
                        PostCode = addressNode.GetTagValue("addr:postcode"),
                        Street = street.GetName()
                    }
                };
            }

            // Returning null leaves the building for the next pass.
            return null;
        });

        // Try to match up the building with a street or neighbouring building through the node web
        FillBuildingsWithData(building =>
        {
            // Take the first building source as entry point to the node web
            OsmGeo entry = _buildingSources[building.Id].First();
            // Pass 3 walks all connected ways from the building's first source. It stops at a
            // source of a building that already has a street, or at any element whose id is a
            // record id and which is a street or carries addr:street.
            OsmGeo resolvedSource = NodeGraphSearch(entry, _ => true, g => (_reverseBuildingSources.TryGetValue(g, out long entryId) && 
                                                                            !buildingsWithoutStreets.ContainsKey(entryId)) ||
                                                                           (dataDictionary.ContainsKey(g.Id!.Value) && (g.IsStreet() || g.HasTag("addr:street"))));
            // SetStreetData then copies address data from the found building, or takes the street
            // name from the found element.
            return resolvedSource is null
                ? null
                : new SiteContextBuildingData
                {
                    BuildingParts = building.BuildingParts,
                    MetaData = SetStreetData(resolvedSource, building.MetaData)
                };
        });

        // Stops early when earlier passes resolved everything, skipping the street-cell build.
        if (!buildingsWithoutStreets.Any())
            return dataDictionary.Values;

        // To speed up the search for nearby streets, we create a cell map of the street nodes
        ConcurrentDictionary<int, Way[]> streetCells = [];
        // Each street is entered in every cell its node path crosses, so candidate streets can be
        // read by cell.
        Parallel.ForEach(_ways.Where(OsmGeoExtensions.IsStreet),
                         street =>
                         {
                             IEnumerable<long> streetNodes = street.GetNodes();
                             foreach (int c in Elevation.ElevationInterpolator.IntersectPath(cellGrid, streetNodes.Select(n => _nodePositionMap[n].xy)).Item1)
                                 streetCells.CreateOrExtendArray(c, street);
                         });

        // Try to find a closer street with iteration
        FillBuildingsWithData(building =>
        {
            // Pass 4: nearest street. Errors are logged per building and turned into null, so one
            // failure does not stop the others.
            try
            {
                // Get all streets crossing the cells around the building
                Way[] closestStreets = buildingCells[building]
                                       .SelectMany(i => GetCellTrianglesWithPadding(cellGrid, i))
                                       .Distinct()
                                       .SelectMany(i => streetCells.TryGetValue(i, out Way[] wi) ? wi : [])
                                       .Distinct()
                                       .ToArray();

                // A building with no street in its 3x3 cell neighbourhood stays without a street.
                if (!closestStreets.Any())
                    return null;

                // Get the boundaries of the building parts to measure the street distances from
                List<Geometry> boundaries = building.BuildingParts.Select(p => p.Silhouette.Boundary)
                                                     .ToList();

                // Distance from the street polygon to the closest boundary of any part.
                double SelectSortPrecedent(Way s)
                {
                    return boundaries.Min(b => GetStreetPolygon(s).Distance(b));
                }
                
                // Candidates are tried nearest first; each is walked to a named street through
                // connected streets, and the first success wins.
                OsmGeo resolved = closestStreets.OrderBy(SelectSortPrecedent)
                .Select(s => NodeGraphSearch(s, g => g.IsStreet(), g => g.HasName()))
                .FirstOrDefault(s => s is not null);

                return resolved is null
                    ? null
                    : new SiteContextBuildingData
                    {
                        BuildingParts = building.BuildingParts,
                        MetaData = SetStreetData(resolved, building.MetaData)
                    };
            }
            catch (Exception e)
            {
                _logger.LogException(e);

                return null;
            }
        });

        // Buildings still unresolved keep their original records in dataDictionary.
        return dataDictionary.Values;

        // Results are computed in parallel but applied one by one. ToArray finishes all reads of
        // buildingsWithoutStreets before the loop removes entries, because the dictionaries are
        // not thread-safe.
        void FillBuildingsWithData(Func<SiteContextBuildingData, SiteContextBuildingData> method)
        {
            foreach (SiteContextBuildingData update in buildingsWithoutStreets.Values.AsParallel().Select(method).ToArray())
            {
                if (update is null)
                    continue;

                // The update replaces the stored record under the same id, and removal keeps the
                // building out of later passes.
                dataDictionary[update.Id] = update;
                buildingsWithoutStreets.Remove(update.Id);
            }
        }

        // For a building or building part, address data is copied from that building's stored
        // record; otherwise the street comes from a street name or an addr:street tag.
        SiteContextBuildingMetaData SetStreetData(OsmGeo source, SiteContextBuildingMetaData target)
        {
            long buildingId = 0;
            // A part is resolved to its building through the reverse map; a building uses its own
            // id.
            if (source.IsBuildingPart())
                buildingId = _reverseBuildingSources[source];
            else if (source.IsBuilding())
                buildingId = source.Id!.Value;

            // When the stored record is not building data, target is returned unchanged.
            if (buildingId != 0)
            {
                return dataDictionary[buildingId] is SiteContextBuildingData sourceBuilding
                    ? target with
                    {
                        Street = sourceBuilding.MetaData.Street,
                        City = sourceBuilding.MetaData.City,
                        Country = sourceBuilding.MetaData.Country,
                        PostCode = sourceBuilding.MetaData.PostCode
                    }
                    : target;
            }

            string street = null;
            if (source.IsStreet())
                street = source.GetName();
            else if (source.HasTag("addr:street"))
                street = source.GetTagValue("addr:street");

            // An empty street leaves the target untouched, so the building stays without a street.
            if (string.IsNullOrEmpty(street))
                return target;

            return target with { Street = street };
        }
    }

    private Elevation.ElevationData BuildCellGrid()
    {
        BoundingBox boundingBox = _mapImportConfiguration.BoundingBox;

        // Start at the bottom left of the bounding box
        dvec2 start = CoordinateConverter.GeographicToRelativePosition(boundingBox.Center,
                                                                       boundingBox.Bottom,
                                                                       boundingBox.Left).xy;

        // Calculate the number of cells on either axis and increment the count to also capture the last bit of the ground grid
        ivec2 cells = (ivec2)dvec2.Ceiling((CoordinateConverter.GeographicToRelativePosition(boundingBox.Center,
                                                                                             boundingBox.Top,
                                                                                             boundingBox.Right).xy - start) / 50.0)
                      + ivec2.Ones;

        // Cells are 50 units square in relative coordinates. An extent of 120 by 80 gives
        // ceil(2.4)+1 = 4 columns and ceil(1.6)+1 = 3 rows, the extra one covering the remainder.
        return new Elevation.ElevationData
        {
            CellSize = new dvec2(50d),
            Start = start,
            ColumnCount = cells.x,
            RowCount = cells.y
        };
    }

    /// <summary>
    /// Maps each house member of an associatedStreet relation, keyed by member type and id, to that
    /// relation's primary street.
    /// </summary>
    private IReadOnlyDictionary<(OsmGeoType GeoType, long Id), Way> ResolveAssociatedStreets()
    {
        Dictionary<long, Way> streetLookup = _ways.Where(OsmGeoExtensions.IsStreet).ToDictionary(s => s.Id!.Value);
        ConcurrentDictionary<(OsmGeoType geoType, long Id), Way> associatedStreets = new();
        // Relations run in parallel, so when a house is in several relations the last write wins
        // in no fixed order.
        Parallel.ForEach(_relations.Where(r => r.GetTagValue("type") == "associatedStreet"),
                         relation =>
                         {
                             foreach (RelationMember member in relation.Members.Where(m => m.GetRole() == RelationRole.Street))
                             {
                                 if (streetLookup.TryGetValue(member.Id, out Way street))
                                 {
                                     // Every street here is name-equal to a key of
                                     // _primaryStreetLookup, so the indexer finds its primary.
                                     street = _primaryStreetLookup[street];

                                     foreach (RelationMember houseMember in relation.Members.Where(m => m.GetRole() == RelationRole.House))
                                         associatedStreets[(houseMember.Type, houseMember.Id)] = street;

                                     // Only the first street member that resolves to a loaded
                                     // street is used for the relation.
                                     return;
                                 }
                             }
                         });

        return new ReadOnlyDictionary<(OsmGeoType, long Id), Way>(associatedStreets);
    }

    /// <summary>
    /// Returns triangle indices for the cell of the given triangle and its eight neighbours.
    /// </summary>
    private IEnumerable<int> GetCellTrianglesWithPadding(Elevation.ElevationData elevationData, int triangleIndex)
    {
        // Get a 3x3 grid centered at start
        ivec2 start = Elevation.ElevationInterpolator.GetTriangleIndexCell(elevationData, triangleIndex);
        // A 3x3 block gives 9 cells at two indices each, 18 entries in total.
        List<int> cells = new(18);
        for (int x = -1; x < 2; x++)
        {
            for (int y = -1; y < 2; y++)
            {
                // Neighbours outside the grid are still converted; the resulting indices are only
                // used as dictionary keys.
                int index = Elevation.ElevationInterpolator.GetTriangleIndexFromCell(elevationData, (dvec2)(start + new ivec2(x, y)));

                // Each cell has two paired triangles, so add them both
                cells.Add(index);
                // The paired index is offset by 3 from the one returned for the cell.
                cells.Add(index + 3);
            }
        }

        return cells;
    }

    // Other
    private static IDictionary<long, SiteContextPseudo3dData> ToCollisionFreeDictionary(IEnumerable<SiteContextPseudo3dData> siteContextData)
    {
        // Groups records by id and keeps one per id: building data first, then landmark data,
        // otherwise the first. For example, a street and a building both with id 42 keep the
        // building.
        return siteContextData.GroupBy(d => d.Id)
                              .ToDictionaryParallel(g => g.Key,
                                                    g =>
                                                    {
                                                        if (g.Count() > 1)
                                                        {
                                                            IEnumerable<SiteContextPseudo3dData> buildings = g.Where(gi => gi is SiteContextBuildingData);
                                                            if (buildings.Any())
                                                                return buildings.First();

                                                            IEnumerable<SiteContextPseudo3dData> landmarks = g.Where(gi => gi is SiteContextLandmarkData);
                                                            if (landmarks.Any())
                                                                return landmarks.First();
                                                        }

                                                        return g.First();
                                                    });
    }

    /// <summary>
    /// Logs and rejects null, invalid or empty geometry. Anything else counts as visible when it
    /// touches the import bounds, even if mostly outside.
    /// </summary>
    private bool IsVisibleGeometry(Geometry geometry, long? id)
    {
        if (geometry is null)
        {
            _logger.LogWarning($"OpenStreetMap element {id} has no geometry");
            return false;
        }

        if (!geometry.IsValid)
        {
            _logger.LogWarning($"OpenStreetMap element {id} has invalid geometry");
            return false;
        }

        if (geometry.IsEmpty)
        {
            _logger.LogWarning($"OpenStreetMap element {id} has empty geometry");
            return false;
        }

        return geometry.Intersects(_importBounds);
    }

    /// <summary>
    /// For each building, the distinct grid triangles crossed by the outlines of all its parts.
    /// </summary>
    private static IReadOnlyDictionary<SiteContextBuildingData, int[]> CalculateBuildingCells(Elevation.ElevationData cellGrid, IEnumerable<SiteContextBuildingData> buildings)
    {
        return buildings.ToDictionaryParallel(b => b, b => b.BuildingParts.SelectMany(p => GetPartElevationTriangles(cellGrid, p)).Distinct().ToArray());
    }
    /// <summary>
    /// For each building, finds address nodes in its cells that are either one of its source
    /// geometry nodes or inside one of its part silhouettes.
    /// </summary>
    private IReadOnlyDictionary<SiteContextBuildingData, Node[]> CalculateBuildingAddressNodes(Elevation.ElevationData cellGrid, IReadOnlyDictionary<SiteContextBuildingData, int[]> buildingsCells)
    {
        // Calculate the cells for all address nodes
        Node[] addressNodes = _source.OfType<Node>().Where(OsmGeoExtensions.IsAddressNode).ToArray();
        // Address nodes are always in _nodePositionMap because CreateNodePositionMap keeps them
        // explicitly.
        Dictionary<Node, Point> addressNodePositions = addressNodes.ToDictionaryParallel(n => n, n =>
        {
            dvec3 position = _nodePositionMap[n.Id!.Value];
            return new Point(position.x, position.y);
        });

        // Buckets address nodes by the grid triangle under their position, so each building only
        // tests nodes in its own cells.
        Dictionary<int, Node[]> cellNodes = addressNodes.AsParallel().GroupBy(n =>
                                                        {
                                                            return Elevation.ElevationInterpolator.GetTriangleIndexFromPoint(cellGrid,
                                                                                                                   _nodePositionMap[n.Id!.Value].xy);
                                                        })
                                                        .ToDictionary(g => g.Key, g => g.ToArray());

        return buildingsCells.ToDictionaryParallel(kvp => kvp.Key,
                                                   kvp =>
                                                   {
                                                       // The nodes of all source geometries of the
                                                       // building, taken from _buildingSources.
                                                       HashSet<long> partNodes = new(_buildingSources[kvp.Key.Id].SelectMany(geo => geo.GetNodes(_wayMap)));
                                                       return kvp.Value
                                                                 .SelectMany(c => cellNodes.TryGetValue(c, out Node[] n) ? n : Enumerable.Empty<Node>())
                                                                 .Where(n => partNodes.Contains(n.Id!.Value) ||
                                                                             kvp.Key.BuildingParts.Any(p => p.Silhouette.Contains(addressNodePositions[n])))
                                                                 .ToArray();
                                                   });
    }

    /// <summary>
    /// Traces the silhouette's coordinate ring through the grid; Item1 holds the crossed triangle
    /// indices.
    /// </summary>
    private static IEnumerable<int> GetPartElevationTriangles(Elevation.ElevationData cellGrid, BuildingPart part)
    {
        Point[] pointArray = part.Silhouette.Coordinates.Select(c => new Point(c.X, c.Y)).ToArray();
        return Elevation.ElevationInterpolator.IntersectPath(cellGrid, pointArray.Select(p => new dvec2(p.X, p.Y)))
                              .Item1;
    }

    /// <summary>
    /// Returns successful responses undisposed, so callers own them. Failures are logged and raised
    /// as HttpRequestException.
    /// </summary>
    private async Task<HttpResponseMessage> SendAndVerifyResponseAsync(HttpRequestMessage request)
    {
        HttpResponseMessage response = await _httpProvider.SendAsync(request, _cancellationToken).ConfigureAwait(false);
        if (!response.IsSuccessStatusCode)
        {
            string content = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            string message;
            try
            {
                // Tries to read a Message field from a JSON error body; a non-JSON body or a
                // missing field falls back to the raw body text.
                message = JObject.Parse(content)["Message"].Value<string>();
            }
            catch
            {
                message = content;
            }

            // The log records the status code, URI and full body; the exception carries only the
            // extracted message.
            _logger.LogError($"{response.StatusCode} status code when requesting {request.RequestUri}\nMessage: {content}");
            throw new HttpRequestException(message);
        }

        return response;
    }

    /// <summary>
    /// Treats ways as equal when their names are equal, so all unnamed ways, whose names are null,
    /// are equal to each other and hash to 0.
    /// </summary>
    private class WayNameComparer : IEqualityComparer<Way>
    {
        public static WayNameComparer Default { get; } = new();

        public bool Equals(Way x, Way y)
        {
            return x?.GetName() == y?.GetName();
        }
        public int GetHashCode(Way obj)
        {
            return obj.GetName()?.GetHashCode() ?? 0;
        }
    }
}
