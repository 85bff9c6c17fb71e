/*
 * Helpers for the OpenStreetMap provider's building pass. They fill in street and address metadata
 * for buildings, find how close a way comes to a set of geometries, map building parts to
 * elevation triangle indices, collect the nodes belonging to a building footprint, and link
 * relation house members to their street way. ClosestWayFinder, BuildingTriangleIndexer,
 * BuildingFootprintBuilder and RelationWayIndexer hold their inputs in public fields that start as
 * null!, so the caller must set them before calling any method. GetResponseAsync sends HTTP
 * requests and turns a failed status into an HttpRequestException that carries the server's error
 * text.
 */
#nullable enable
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Eltador.SiteModels.DataTypes;
using Eltador.SiteModels.Elevation;
using GeoAPI.Geometries;
using Newtonsoft.Json.Linq;
using NetTopologySuite.Geometries;
using OsmSharp;
using Support;
using Way = OsmSharp.Way;

namespace Eltador.SiteModels.OpenStreetMap
{
    /// <summary>
    /// OpenStreetmap data provider.
    /// </summary>
    public partial class OpenStreetmapProvider
    {
        private sealed partial class BuildingContext
        {
            internal OsmGeo FindStreetWay(Way way)
            {
                // Returns whatever FindRelatedFeature yields for this way when it searches with a
                // street predicate and a has-name predicate.
                return Provider.FindRelatedFeature(way, w => w.IsStreet(), w => w.HasName());
            }

            internal SiteModelBuildingMetaData? ResolveMetaData(OsmGeo w, SiteModelBuildingMetaData? meta)
            {
                // A matchId of zero means there is no owning building to copy the address from, so
                // the name-based lookup below is used instead.
                var matchId = 0L;
                if (w.IsBuildingPart())
                    matchId = Provider.geometryIds[w];
                else if (w.IsBuilding())
                    matchId = w.Id!.Value;
                if (matchId != 0)
                {
                    // If the entry is not a SiteModelBuildingData, meta is returned unchanged.
                    // Otherwise only the four address fields are copied, and meta must be non-null
                    // because of the ! dereference.
                    var sibling = Buildings[matchId] as SiteModelBuildingData;
                    return sibling is not null
                        ? meta!.Value with
                        {
                            Street = sibling.MetaData.Street,
                            City = sibling.MetaData.City,
                            Country = sibling.MetaData.Country,
                            PostCode = sibling.MetaData.PostCode
                        }
                        : meta;
                }
                // A street's name, or else a plain name tag, becomes Street. A missing or empty
                // name returns meta untouched.
                string? address = null;
                if (w.IsStreet())
                    address = w.GetName();
                else if (w.HasTag("name"))
                    address = w.GetTagValue("name");
                return string.IsNullOrEmpty(address) ? meta : meta!.Value with { Street = address };
            }
        }

        private sealed class ClosestWayFinder
        {
            public List<IGeometry> Geometries = null!;
            public BuildingContext resolver = null!;

            internal double MinimumDistance(Way way)
            {
                // Measures the way's cached geometry against each geometry and keeps the smallest
                // distance. An empty Geometries list makes Min throw.
                return Geometries.Min(g => resolver.Provider.GetCachedGeometry(way).Distance(g));
            }
        }

        private sealed class BuildingTriangleIndexer
        {
            public ElevationData Elevation = null!;

            internal int[] GetTriangleIndices(SiteModelBuildingData building)
            {
                // Parts that overlap the same triangles would repeat their indices. Distinct keeps
                // each triangle once.
                return building.BuildingParts.SelectMany(SelectPartTriangleIndices).Distinct().ToArray();
            }

            internal IEnumerable<int> SelectPartTriangleIndices(BuildingPart part)
            {
                return GetIntersectedIndices(Elevation, part);
            }
        }

        private sealed class BuildingFootprintBuilder
        {
            public OpenStreetmapProvider Provider = null!;
            public ElevationData Elevation = null!;
            public Dictionary<int, Node[]> nodesByWayId = null!;
            public Dictionary<Node, Point> pointsByNode = null!;

            internal Point ToPoint(Node node)
            {
                // The position is looked up by node id, and only x and y are used for the planar
                // point.
                var position = Provider.nodeCoordinates[node.Id!.Value];
                return new Point(position.x, position.y);
            }

            internal int GetTriangleIndex(Node node)
            {
                // Finds the elevation triangle that contains the node's planar position.
                return ElevationInterpolator.GetTriangleIndexFromPoint(Elevation, Provider.nodeCoordinates[node.Id!.Value].xy);
            }

            internal Node[] GetFootprintNodes(KeyValuePair<SiteModelBuildingData, int[]> building)
            {
                // A candidate node is kept if its id is among the ids gathered from the building's
                // geometries, or if its point lies inside any part silhouette. Candidates come
                // from the building's triangle indices, and every one must have an entry in
                // pointsByNode.
                var buildingWayIds = new HashSet<long>(Provider.geometriesById[building.Key.Id].SelectMany(GetNodeParentIds));
                return building.Value
                    .SelectMany(GetWayNodes)
                    .Where(node => buildingWayIds.Contains(node.Id!.Value)
                        || building.Key.BuildingParts.Any(part => part.Silhouette.Contains(pointsByNode[node])))
                    .ToArray();
            }

            internal IEnumerable<long> GetNodeParentIds(OsmGeo geo)
            {
                return geo.GetNodes(Provider.WaysById);
            }

            internal IEnumerable<Node> GetWayNodes(int index)
            {
                // A triangle index with no nodes contributes nothing instead of throwing.
                if (!nodesByWayId.TryGetValue(index, out var nodes))
                    return Enumerable.Empty<Node>();
                return nodes;
            }
        }

        private sealed class RelationWayIndexer
        {
            public Dictionary<long, Way> waysById = null!;
            public OpenStreetmapProvider Provider = null!;
            public ConcurrentDictionary<(OsmGeoType, long), Way> relationWaysByMember = null!;

            internal void IndexRelationWays(Relation relation)
            {
                // Only the first street member that exists in waysById is used, because the method
                // returns after handling it.
                foreach (var member in relation.Members.Where(DelegateCache.Instance.IsStreetMember))
                {
                    if (!waysById.TryGetValue(member.Id, out var way))
                        continue;
                    // Swaps in the way that StreetLookup maps this way to, so house members point
                    // at that way.
                    way = Provider.StreetLookup[way];
                    foreach (var houseMember in relation.Members.Where(DelegateCache.Instance.IsHouseMember))
                    {
                        // Keys combine the member type and id. A later relation overwrites an
                        // earlier one for the same member.
                        relationWaysByMember[(houseMember.Type, houseMember.Id)] = way;
                    }
                    return;
                }
            }
        }

        [StructLayout(LayoutKind.Auto)]
        private struct BuildingContext2
        {
            public OsmGeo Element;
            public List<BuildingPart> BuildingParts;
        }

        private async Task<HttpResponseMessage> GetResponseAsync(HttpRequestMessage request)
        {
            // Uses the provider's cancellationToken, and ConfigureAwait(false) avoids resuming on
            // the captured context.
            var response = await httpProvider.SendAsync(request, cancellationToken).ConfigureAwait(false);
            if (!response.IsSuccessStatusCode)
            {
                var responseContent = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                string? valueOrDefault;
                try
                {

                    // Prefers the "error" property of a JSON body. If that fails, the catch uses
                    // the raw body text as the exception message.
                    valueOrDefault = JObject.Parse(responseContent)["error"].Value<string>();

                }
                catch
                {

                    valueOrDefault = responseContent;

                }

                // Logs the status code, request URI and full body before throwing.
                Log2.LogDebug(logger, string.Format(StringTable.ReadStringAt(4252), response.StatusCode, request.RequestUri, responseContent));
                throw new HttpRequestException(valueOrDefault);
            }

            // A successful response is returned undisposed, so the caller owns it.
            return response;
        }
    }
}
