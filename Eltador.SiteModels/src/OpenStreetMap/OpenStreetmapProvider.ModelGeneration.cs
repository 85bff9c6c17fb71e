/*
 * Builds a site model from OpenStreetMap data. Generate3dModelAsync claims the provider instance,
 * fetches the OSM elements and turns them into shared lookups: node coordinates, ways by node id
 * and ways by id. Only then does it run pseudo-3D building, landmark and street extraction in
 * parallel, and it passes the merged results through ProcessBuildings. The nested classes hold
 * state that the lambdas capture. Pseudo3dContext turns a building element and its parts into
 * building or landmark data, reading the provider's lookups and recording part lists in
 * ParentsById.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Eltador.SiteModels.DataTypes;
using GeoAPI.Geometries;
using GlmSharp;
using OsmSharp;
using Support;


namespace Eltador.SiteModels.OpenStreetMap
{
    public partial class OpenStreetmapProvider
    {
        /// <summary>
        /// Runs at most once per instance: geometryCount serves as a claim flag, and nothing in
        /// this method sets it back to 0, so a second call throws even after the first has
        /// finished.
        /// </summary>
        private async Task<List<SiteModelPseudo3dData>> Generate3dModelAsync(CancellationToken cancellationToken)
        {
            // CompareExchange moves geometryCount from 0 to 1 in one atomic step, so of two
            // concurrent callers only one can pass; any non-zero value means the instance is
            // already claimed.
            if (Interlocked.CompareExchange(ref geometryCount, 1, 0) != 0) {
                throw new InvalidOperationException("Another model generation is running on this object already. Please create a new instance if you want to run multiple model generations in parallel.");
            }
            // The token is kept in a field because the helper methods started below take no token
            // argument.
            this.cancellationToken = cancellationToken;

            // Language detection runs alongside the fetch and is awaited only at the point where
            // culture must be set, before the builders start.
            Task<CultureInfo> cultureTask = Task.Run(() => DetectDefaultLanguage());
            osmGeos = await Task.Run(() => FetchOsmGeometries()).ConfigureAwait(false);

            boundaryGeometry = OsmGeoExtensions.GetPolygon(configuration.BoundingBox);

            // Ways and relations are split out by type once, so later steps need not filter
            // osmGeos again.
            Ways = osmGeos.OfType<Way>().ToList();
            relations = osmGeos.OfType<Relation>().ToList();
            nodeCoordinates = await Task.Run(() => BuildNodeCoordinates()).ConfigureAwait(false);
            waysByNodeId = await Task.Run(() => BuildWayLookup()).ConfigureAwait(false);
            // ToDictionary throws on a duplicate way id, and Id.Value throws for a way without an
            // id.
            WaysById = Ways.ToDictionary(way => way.Id.Value);
            culture = await cultureTask.ConfigureAwait(false);

            // The three extraction tasks start only after every lookup field above has been
            // assigned, because the builders read them.
            var pseudo3dProvider = Task.Run(() => BuildPseudo3dData());
            var landmarksProvider = Task.Run(() => GetLandmarks());
            var streetsProvider = Task.Run(() => GetStreetData());

            // WhenAll returns results in argument order (pseudo-3D, streets, landmarks), not in
            // start order; if any task faults, the await rethrows and no result is returned.
            var result = await Task.WhenAll(pseudo3dProvider, streetsProvider, landmarksProvider).ConfigureAwait(false);
            IEnumerable<SiteModelPseudo3dData> combinedResult = result.SelectMany(x => x);
            // ProcessBuildings receives the whole flattened sequence, street and landmark items
            // included, not only buildings.
            combinedResult = ProcessBuildings(combinedResult);
            return combinedResult.ToList();
        }

        /// <summary>
        /// Holds captured state for node filtering and positioning.
        /// </summary>
        private sealed class NodeCoordinateContext
        {
            public HashSet<long> NodeIds;
            public OpenStreetmapProvider Provider;

            public NodeCoordinateContext()
            {
            }

            /// <summary>
            /// Address nodes are always kept; any other node is kept only if its id is in NodeIds,
            /// and a node without an id makes Id.Value throw.
            /// </summary>
            internal bool IsRelevantNode(OsmSharp.Node node)
            {
                if (!OsmGeoExtensions.IsAddressNode(node))
                {
                    return NodeIds.Contains(((OsmGeo)node).Id.Value);
                }
                return true;
            }

            internal dvec3 GetRelativePosition(OsmSharp.Node node)
            {
                // Positions are relative to the bounding box centre, so coordinates are local to
                // the site.
                return OsmGeoExtensions.GetRelativePositionTo(node, Provider.configuration.BoundingBox.Center);
            }
        }

        /// <summary>
        /// Builds the reverse index from a node id to the ways that reference it.
        /// </summary>
        private sealed class WayIndexer
        {
            public ConcurrentDictionary<long, Way[]> WayIndex;

            public WayIndexer()
            {
            }

            /// <summary>
            /// The index is a ConcurrentDictionary, so several threads can share it while calling
            /// IndexWay.
            /// </summary>
            internal void IndexWay(Way way)
            {
                foreach (long node in way.Nodes)
                {
                    DictionaryHelpers.AddOrAppend(WayIndex, node, new[] { way });
                }
            }
        }

        private sealed class Pseudo3dContext
        {
            public IDictionary<OsmGeo, OsmGeo[]> ParentsByMember;
            public OpenStreetmapProvider Provider;
            public ConcurrentDictionary<long, OsmGeo[]> ParentsById;

            public Pseudo3dContext()
            {
            }

            /// <summary>
            /// Adds each part under the element with its own polygon. If the parts cover less than
            /// DefaultSimplifyTolerance of the element's outline area, the outline is also added as
            /// a part. For example, parts of 40 m² inside a 100 m² outline give 0.4, and the
            /// outline is added only if 0.4 is below the tolerance. With no parts, the element
            /// itself is the only part.
            /// </summary>
            internal SiteModelPseudo3dData BuildSiteModel(OsmGeo element)
            {
                var context = default(BuildingContext2);
                context.Element = element;
                context.BuildingParts = new List<BuildingPart>();
                if (ParentsByMember.TryGetValue(context.Element, out var parts))
                {
                    foreach (var part in parts)
                    {
                        AddBuildingPart(part, null, ref context);
                    }
                    var outline = OsmGeoExtensions.GetPolygon(context.Element, Provider.nodeCoordinates, Provider.WaysById);
                    // With a zero outline area the ratio is infinite or NaN, the comparison is
                    // false, and the outline is not added.
                    if (context.BuildingParts.Sum<BuildingPart>(buildingPart => buildingPart.Silhouette.Area) / outline.Area < OpenStreetmapProvider.DefaultSimplifyTolerance)
                    {
                        AddBuildingPart(context.Element, outline, ref context);
                    }
                }
                else
                {
                    AddBuildingPart(context.Element, null, ref context);
                }
                // Parts outside the site are skipped, so an element with nothing left yields null.
                if (!context.BuildingParts.Any())
                {
                    return null;
                }
                // The element counts as a landmark if it is one itself, or otherwise if any of its
                // parts is; the name comes from the element, but the landmark type comes from
                // whichever of these matched.
                var value = OsmGeoExtensions.IsLandmark(context.Element) ? context.Element : ((parts == null) ? null : parts.FirstOrDefault(OsmGeoExtensions.IsLandmark));
                if (value != null)
                {
                    return new SiteModelLandmarkData
                    {
                        MetaData = new SiteModelLandmarkMetaData
                        {
                            Id = OsmGeoExtensions.GetId(context.Element),
                            Name = OsmGeoExtensions.GetName(context.Element),
                            NameTranslations = new SequenceEqualsDictionary<CultureInfo, string>(OsmGeoExtensions.GetNameTranslationData(context.Element, Provider.culture)),
                            LandmarkType = OsmGeoExtensions.GetLandmarkType(value)
                        },
                        BuildingParts = context.BuildingParts
                    };
                }
                var siteModelBuildingData = new SiteModelBuildingData
                {
                    MetaData = new SiteModelBuildingMetaData
                    {
                        Id = OsmGeoExtensions.GetId(context.Element),
                        City = OsmGeoExtensions.GetTagValue(context.Element, "addr:city"),
                        Country = OsmGeoExtensions.GetTagValue(context.Element, "addr:country"),
                        HouseNumber = OsmGeoExtensions.GetTagValue(context.Element, "addr:housenumber"),
                        PostCode = OsmGeoExtensions.GetTagValue(context.Element, "addr:postcode"),
                        Street = OsmGeoExtensions.GetTagValue(context.Element, "addr:street"),
                        BuildingType = OsmGeoExtensions.GetEnumTagValue<BuildingType>(context.Element, "building"),
                        Name = OsmGeoExtensions.GetName(context.Element),
                        NameTranslations = new SequenceEqualsDictionary<CultureInfo, string>(OsmGeoExtensions.GetNameTranslationData(context.Element, Provider.culture))
                    },
                    BuildingParts = context.BuildingParts
                };
                // Only buildings, not landmarks, record their part list here, keyed by the
                // building data's Id; without parts the list is just the element.
                ParentsById[siteModelBuildingData.Id] = parts ?? new OsmGeo[1]
                {
                    context.Element
                };
                return siteModelBuildingData;
            }

            /// <summary>
            /// A null silhouette means the polygon is computed from the element's nodes and ways.
            /// </summary>
            internal void AddBuildingPart(OsmGeo osmGeo, IGeometry silhouette, ref OpenStreetmapProvider.BuildingContext2 context)
            {
                if (silhouette == null)
                {
                    silhouette = OsmGeoExtensions.GetPolygon(osmGeo, Provider.nodeCoordinates, Provider.WaysById);
                }
                if (!Provider.IsGeometryInSite(silhouette, osmGeo.Id))
                {
                    return;
                }
                // The outer element is passed to the height getters as parent, except when the
                // part being added is the element itself, which gets null.
                var parent = ((object)osmGeo == (object)context.Element) ? null : context.Element;
                var minimumFacadeHeight = OsmGeoExtensions.GetMinimumFacadeHeight(osmGeo, parent);
                var maximumFacadeHeight = OsmGeoExtensions.GetMaximumFacadeHeight(osmGeo, parent);
                // A part whose minimum facade height exceeds its maximum (for example 10 against
                // 6) is logged and left out rather than added.
                if (minimumFacadeHeight > maximumFacadeHeight)
                {
                    Log2.Warning(Provider.logger, string.Format("Minimum height of building part {0} is larger than its maximum height.", (object)osmGeo.Id));
                }
                else
                {
                    var item = new BuildingPart
                    {
                        Silhouette = silhouette,
                        WallMinimumHeight = minimumFacadeHeight,
                        WallHeight = maximumFacadeHeight,
                        WallMaterialType = OsmGeoExtensions.GetEnumTagValue<WallMaterialType>(osmGeo, "building:facade"),
                        WallColor = OpenStreetMapColorParser.GetBuildingColor(osmGeo),
                        RoofHeight = OsmGeoExtensions.GetRoofHeight(osmGeo, parent),
                        RoofMaterialType = OsmGeoExtensions.GetEnumTagValue<RoofMaterialType>(osmGeo, "building:roof"),
                        RoofColor = OpenStreetMapColorParser.GetRoofColor(osmGeo),
                        RoofShape = OsmGeoExtensions.GetEnumTagValue<RoofShape>(osmGeo, "building:roof:shape")
                    };
                    context.BuildingParts.Add(item);
                }
            }
        }

        /// <summary>
        /// Pairs the captured parent key with each member element, giving (parent id, member)
        /// tuples.
        /// </summary>
        private sealed class GroupCapture
        {
            public KeyValuePair<long, OsmGeo[]> ParentEntry;

            public GroupCapture()
            {
            }

            internal System.ValueTuple<long, OsmGeo> ToKeyedTuple(OsmGeo osmGeo)
            {
                return new System.ValueTuple<long, OsmGeo>
                {
                    Item1 = ParentEntry.Key,
                    Item2 = osmGeo
                };
            }
        }

        private sealed partial class GeoBuffer
        {
            public List<OsmGeo> GeoObjects;
            public HashSet<long> IdsToKeep;
            public List<long> ExcludedIds;
        }
    }
}
