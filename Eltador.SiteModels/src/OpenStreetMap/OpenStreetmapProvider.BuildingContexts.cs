/*
 * Supplies the small state-holding classes whose methods serve as filters, selectors and
 * converters when OpenStreetMap data is turned into site buildings. BuildingCache assigns building
 * parts to parent outlines in two ways: by geometric containment in a footprint
 * (CacheIntersectingParts) and by building relations (CacheBuildingRelation). Both paths claim
 * parts through the shared Visited set under a lock, so a part is recorded under whichever parent
 * claims it first. BuildingContext indexes ways by elevation tile and offers converters that
 * return a new building with street or address metadata, or null when nothing matches.
 * MoveBuildingsToPseudo3d runs such a converter over the pending buildings.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using Eltador.Core;
using Eltador.SiteModels.DataTypes;
using GlmSharp;
using GeoAPI.Geometries;
using NetTopologySuite.Triangulate;
using OsmSharp;
using OsmSharp.Tags;
using System.Linq;
using Eltador.SiteModels.Elevation;
using NetTopologySuite.Precision;
using Support;

namespace Eltador.SiteModels.OpenStreetMap
{
    public partial class OpenStreetmapProvider
    {
        private sealed partial class GeoBuffer
        {
            /// <summary>
            /// Both conditions must hold: the object itself must be in GeoObjects and its id must
            /// be in IdsToKeep.
            /// </summary>
            internal bool IsKept((long, OsmGeo) entry)
            {
                return GeoObjects.Contains(entry.Item2) && IdsToKeep.Contains(entry.Item1);
            }

            internal bool IsNotExcluded((long, OsmGeo) entry)
            {
                return !ExcludedIds.Contains(entry.Item1);
            }
        }

        /// <summary>
        /// Holds the shared inputs and outputs for matching building parts to their parents; its
        /// methods are used as delegates over element sequences.
        /// </summary>
        private sealed class BuildingCache
        {
            public OpenStreetmapProvider provider;
            public (OsmGeo, IGeometry)[] Polygons;
            /// <summary>
            /// Parts already assigned to a parent; guarded by a lock, while PartsByParent is a
            /// concurrent dictionary.
            /// </summary>
            public HashSet<OsmGeo> Visited;
            public ConcurrentDictionary<OsmGeo, OsmGeo[]> PartsByParent;
            /// <summary>
            /// ObjectsById resolves a relation's outline member, and LookupById resolves its part
            /// members.
            /// </summary>
            public Dictionary<long, OsmGeo> ObjectsById;
            public Dictionary<long, OsmGeo> LookupById;

            /// <summary>
            /// Pairs the element with its polygon so later filters do not rebuild the geometry.
            /// </summary>
            internal (OsmGeo, IGeometry) BuildPolygon(OsmGeo geo)
            {
                return (geo, OsmGeoExtensions.GetPolygon(geo, provider.nodeCoordinates, provider.WaysById));
            }

            internal bool MatchesPolygon((OsmGeo, IGeometry) entry)
            {
                return provider.IsGeometryInSite(entry.Item2, entry.Item1.Id);
            }

            /// <summary>
            /// Uses the element's own polygon as a footprint and collects every cached part polygon
            /// nearly contained in it; elements outside the site are skipped.
            /// </summary>
            internal void CacheIntersectingParts(OsmGeo element)
            {
                var filter = new FootprintFilter();
                filter.Footprint = OsmGeoExtensions.GetPolygon(element, provider.nodeCoordinates, provider.WaysById);
                if (!provider.IsGeometryInSite(filter.Footprint, element.Id))
                {
                    return;
                }

                OsmGeo[] parts = Polygons
                    .Where(filter.OverlapsFootprint)
                    .Select(DelegateCache.Instance.GetTupleGeo)
                    .ToArray();
                if (parts.Any())
                {
                    lock (Visited)
                    {
                        // ToArray runs the lazy Where inside the lock, so each Visited.Add happens
                        // while the lock is held; Add returns false for parts already claimed,
                        // which drops them here.
                        parts = parts.Where(Visited.Add).ToArray();
                    }
                    if (parts.Any())
                    {
                        // If the element already has an entry, TryAdd leaves the existing parts
                        // unchanged.
                        PartsByParent.TryAdd(element, parts);
                    }
                }
            }

            internal void CacheBuildingRelation(Relation relation)
            {
                var context = new RelationPartsContext();
                // Only relations whose type tag reads as Building are processed.
                if (OsmGeoExtensions.GetEnumTagValue<RelationType>(relation, StringTable.ReadStringAt(150)) != RelationType.Building)
                {
                    return;
                }

                RelationMember[] members = relation.Members;
                // Takes the id of the first outline member; FirstOrDefault yields 0 when there is
                // none, which the next check treats as no outline.
                long outlineId = members
                    .Where(DelegateCache.Instance.IsOutlineMember)
                    .Select(DelegateCache.Instance.GetMemberId)
                    .FirstOrDefault();
                if (outlineId == 0L)
                {
                    return;
                }

                OsmGeo outline;
                if (!ObjectsById.TryGetValue(outlineId, out outline))
                {
                    return;
                }

                // Part members are resolved through LookupById; unresolved ids come back null and
                // are removed by the IsGeoPresent filter.
                context.Parts = members
                    .Where(DelegateCache.Instance.IsPartMember)
                    .Select(ResolveMember)
                    .Where(DelegateCache.Instance.IsGeoPresent)
                    .ToArray();
                if (context.Parts.Any())
                {
                    lock (Visited)
                    {
                        context.Parts = context.Parts.Where(Visited.Add).ToArray();
                    }
                    if (context.Parts.Any())
                    {
                        // An outline that already has parts gets the union through MergeParts,
                        // e.g. existing [A, B] plus new [B, C] gives [A, B, C].
                        PartsByParent.AddOrUpdate(outline, context.Parts, context.MergeParts);
                    }
                }
            }

            /// <summary>
            /// Returns null when the id is not in LookupById, since TryGetValue leaves the out
            /// value at its default.
            /// </summary>
            internal OsmGeo ResolveMember(RelationMember member)
            {
                OsmGeo geo;
                LookupById.TryGetValue(member.Id, out geo);
                return geo;
            }
        }

        /// <summary>
        /// Captures one footprint so that its overlap test can be passed as a Where predicate.
        /// </summary>
        private sealed class FootprintFilter
        {
            public IGeometry Footprint;

            internal bool OverlapsFootprint((OsmGeo, IGeometry) entry)
            {
                return GeometryExtensions.NearlyContains(Footprint, entry.Item2);
            }
        }

        private sealed class RelationPartsContext
        {
            public OsmGeo[] Parts;

            /// <summary>
            /// Keeps existing parts first and appends the new ones, dropping duplicates; the parent
            /// argument is unused but required by the AddOrUpdate delegate shape.
            /// </summary>
            internal OsmGeo[] MergeParts(OsmGeo parent, OsmGeo[] existingParts)
            {
                return existingParts.Concat(Parts).Distinct().ToArray();
            }
        }

        private sealed partial class BuildingContext
        {
            public ElevationData Elevation;
            public OpenStreetmapProvider Provider;
            /// <summary>
            /// Maps an elevation tile id to the ways whose paths cross that tile; filled by
            /// IndexWay.
            /// </summary>
            public ConcurrentDictionary<int, Way[]> WaysByTile;
            public Dictionary<long, SiteModelBuildingData> BuildingsById;
            public IDictionary<long, SiteModelPseudo3dData> Buildings;
            public IReadOnlyDictionary<(OsmGeoType, long), Way> WaysByRef;
            public IReadOnlyDictionary<SiteModelBuildingData, Node[]> NodesByBuilding;
            public IReadOnlyDictionary<SiteModelBuildingData, int[]> TileIdsByBuilding;

            /// <summary>
            /// Maps the way's node ids to planar positions, asks the interpolator which tiles the
            /// path crosses, and appends the way to each of those tiles.
            /// </summary>
            internal void IndexWay(Way way)
            {
                long[] nodes = OsmGeoExtensions.GetNodes(way);
                foreach (int tileId in ElevationInterpolator.IntersectPath(Elevation, nodes.Select(NodePosition)).Item1)
                {
                    DictionaryHelpers.AddOrAppend<int, Way>(WaysByTile, tileId, new[] { way });
                }
            }

            internal dvec2 NodePosition(long nodeId)
            {
                return Provider.nodeCoordinates[nodeId].xy;
            }

            /// <summary>
            /// ToArray completes the parallel conversion before the loop, so BuildingsById is not
            /// modified while the query still enumerates its values; null results leave the
            /// building in place.
            /// </summary>
            internal void MoveBuildingsToPseudo3d(Func<SiteModelBuildingData, SiteModelBuildingData> convert)
            {
                foreach (SiteModelBuildingData building in BuildingsById.Values.AsParallel().Select(convert).ToArray())
                {
                    if (building != null)
                    {
                        Buildings[building.Id] = (SiteModelPseudo3dData)building;
                        BuildingsById.Remove(building.Id);
                    }
                }
            }

            /// <summary>
            /// Looks up a way keyed by the building id as a way reference and returns null if there
            /// is none. The metadata is cloned, so the input building's metadata is not changed.
            /// </summary>
            internal SiteModelBuildingData WithStreetMetaData(SiteModelBuildingData building)
            {
                Way way;
                if (!WaysByRef.TryGetValue((OsmGeoType.Way, building.Id), out way))
                {
                    return null;
                }

                var result = new SiteModelBuildingData { BuildingParts = building.BuildingParts };
                var metaData = (SiteModelBuildingMetaData)building.MetaData.Clone();
                metaData.Street = OsmGeoExtensions.GetName(way);
                result.MetaData = metaData;
                return result;
            }

            /// <summary>
            /// Uses the building's first associated node, and returns null when the building has
            /// none.
            /// </summary>
            internal SiteModelBuildingData BuildMetaData(SiteModelBuildingData building)
            {
                Node node = NodesByBuilding[building].FirstOrDefault();
                if (node == null)
                {
                    return null;
                }

                SiteModelBuildingMetaData metaData;
                // A node carrying the tag that becomes Street supplies the full address from its
                // own tags.
                if (OsmGeoExtensions.HasTag(node, StringTable.ReadStringAt(615)))
                {
                    metaData = (SiteModelBuildingMetaData)building.MetaData.Clone();
                    metaData.City = OsmGeoExtensions.GetTagValue(node, StringTable.ReadStringAt(3937));
                    metaData.Country = OsmGeoExtensions.GetTagValue(node, StringTable.ReadStringAt(3956));
                    metaData.HouseNumber = OsmGeoExtensions.GetTagValue(node, StringTable.ReadStringAt(117));
                    metaData.PostCode = OsmGeoExtensions.GetTagValue(node, StringTable.ReadStringAt(3981));
                    metaData.Street = OsmGeoExtensions.GetTagValue(node, StringTable.ReadStringAt(615));
                }
                else
                {
                    Way street;
                    // Otherwise the street name comes from a way looked up by the node's id, and
                    // only house number and postcode are read from the node; no such way gives
                    // null.
                    if (!WaysByRef.TryGetValue((OsmGeoType.Node, node.Id.Value), out street))
                    {
                        return null;
                    }
                    metaData = (SiteModelBuildingMetaData)building.MetaData.Clone();
                    metaData.HouseNumber = OsmGeoExtensions.GetTagValue(node, StringTable.ReadStringAt(117));
                    metaData.PostCode = OsmGeoExtensions.GetTagValue(node, StringTable.ReadStringAt(3981));
                    metaData.Street = OsmGeoExtensions.GetName(street);
                }

                return new SiteModelBuildingData { BuildingParts = building.BuildingParts, MetaData = metaData };
            }

            /// <summary>
            /// Takes the first source geometry recorded for the building id and searches for a
            /// related feature accepted by IsCandidate.
            /// </summary>
            internal SiteModelBuildingData MatchBuildingByGeometry(SiteModelBuildingData building)
            {
                OsmGeo geometry = Provider.geometriesById[building.Id].First();
                OsmGeo related = Provider.FindRelatedFeature(geometry, DelegateCache.Instance.AlwaysTrue, IsCandidate);
                if (related != null)
                {
                    return new SiteModelBuildingData { BuildingParts = building.BuildingParts, MetaData = ResolveMetaData(related, building.MetaData) };
                }
                return null;
            }

            /// <summary>
            /// A feature mapped to a building id that is no longer pending in BuildingsById
            /// qualifies. A feature whose id is among the converted Buildings qualifies only if it
            /// is a street or carries the street tag.
            /// </summary>
            internal bool IsCandidate(OsmGeo geo)
            {
                long id;
                if (Provider.geometryIds.TryGetValue(geo, out id) && !BuildingsById.ContainsKey(id))
                {
                    return true;
                }
                if (Buildings.ContainsKey(geo.Id.Value))
                {
                    return OsmGeoExtensions.IsStreet(geo) || OsmGeoExtensions.HasTag(geo, StringTable.ReadStringAt(615));
                }
                return false;
            }

            /// <summary>
            /// Gathers the ways from the building's tiles and the tiles returned for each of them,
            /// removing duplicates at both stages. The ways are ordered by minimum distance to the
            /// silhouette boundaries of the building's parts, and the first way for which
            /// FindStreetWay returns a set value supplies the metadata. Any exception is logged and
            /// yields null.
            /// </summary>
            internal SiteModelBuildingData FindNearestWayBuilding(SiteModelBuildingData building)
            {
                try
                {
                    var finder = new ClosestWayFinder();
                    finder.resolver = this;
                    Way[] ways = TileIdsByBuilding[building]
                        .SelectMany(TileIdsOf)
                        .Distinct()
                        .SelectMany(WaysInTile)
                        .Distinct()
                        .ToArray();
                    if (!ways.Any())
                    {
                        return null;
                    }

                    finder.Geometries = building.BuildingParts.Select(DelegateCache.Instance.GetSilhouetteBoundary).ToList();
                    OsmGeo street = ways
                        .OrderBy(finder.MinimumDistance)
                        .Select(FindStreetWay)
                        .FirstOrDefault(DelegateCache.Instance.IsOsmGeoSet);
                    if (street != null)
                    {
                        return new SiteModelBuildingData { BuildingParts = building.BuildingParts, MetaData = ResolveMetaData(street, building.MetaData) };
                    }
                    return null;
                }
                catch (Exception e)
                {
                    Log2.LogException(Provider.logger, e);
                    return null;
                }
            }

            /// <summary>
            /// Expands one tile id into the indices the provider returns for it on the elevation
            /// grid.
            /// </summary>
            internal IEnumerable<int> TileIdsOf(int tileId)
            {
                return Provider.GetTriangleIndices(Elevation, tileId);
            }

            /// <summary>
            /// Tiles with no indexed ways yield an empty sequence instead of failing the
            /// SelectMany.
            /// </summary>
            internal IEnumerable<Way> WaysInTile(int tileId)
            {
                Way[] ways;
                if (!WaysByTile.TryGetValue(tileId, out ways))
                {
                    return Enumerable.Empty<Way>();
                }
                return ways;
            }
        }
    }
}
