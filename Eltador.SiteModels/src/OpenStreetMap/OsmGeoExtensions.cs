using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using GeoAPI.Geometries;
using NetTopologySuite.Geometries;
using GlmSharp;
using OsmSharp;
using OsmSharp.Tags;
using Eltador.SiteModels.DataTypes;
using Support;

namespace Eltador.SiteModels.OpenStreetMap
{
    /// <summary>
    /// Extension methods for OSM data.
    /// </summary>
    public static partial class OsmGeoExtensions
    {
        #region Constants

        private static readonly Regex DistanceRegex = new Regex(@"(\d+(?:\.\d+)?)\s*(km|nm|mi|\(us\)|ft|'|\(us\)in|mi|m|″|""|\(us\))");
        private static readonly Regex HeightFtInRegex = new Regex(@"(\d+)'\s*(\d+)");
        private const double LevelHeight = 2.5;
        private const double DefaultFloorHeight = 7.5;
        private const double MinimumRoofHeight = 0.5;

        #endregion
        #region Public Methods

        /// <summary>
        /// Returns a value indicating whether the input item is tagged as being underground
        /// according to its 'location', 'tunnel' and 'layer' tags.
        /// </summary>
        /// <param name="geo">The OSM item.</param>
        /// <returns>A value indicating whether the input item is tagged as being underground
        /// according to its 'location', 'tunnel' and 'layer' tags.</returns>
        public static bool IsUnderground(this OsmGeo geo)
        {
            // Any tunnel tag marks the item as underground, whatever its value, including "no".
            if (geo.GetTagValue("location") == "underground" || geo.HasTag("tunnel"))
                return true;

            // Only an integer layer below zero counts. A non-numeric layer is ignored.
            if (int.TryParse(geo.GetTagValue("layer"), out var layer) && layer < 0)
                return true;

            return false;
        }

        /// <summary>
        /// Returns a value indicating whether the input geo is tagged as a building item.
        /// </summary>
        /// <param name="geo">The OSM item.</param>
        /// <returns>A value indicating whether the input geo is tagged as a building item.</returns>
        public static bool IsBuilding(this OsmGeo geo)
        {
            return geo.IsAreaWithTag("building");
        }

        /// <summary>
        /// Returns a value indicating whether the input geo is tagged as a building part.
        /// </summary>
        /// <param name="geo">The OSM item.</param>
        /// <returns>A value indicating whether the input geo is tagged as a building part.</returns>
        public static bool IsBuildingPart(this OsmGeo geo)
        {
            return geo.IsAreaWithTag("building:part");
        }

        /// <summary>
        /// Returns a value indicating whether the input geo is tagged as being a
        /// roof part.
        /// </summary>
        /// <param name="geo">The OSM item.</param>
        /// <returns>A value indicating whether the input geo is tagged as being a
        /// roof part.</returns>
        public static bool IsRoof(this OsmGeo geo)
        {
            return IsTagRoof(geo.Tags);
        }

        private static bool IsTagRoof(TagsCollectionBase tags)
        {
            // Both the building and building:part tags are checked, so a building that is itself a
            // roof and a roof part are both detected.
            return tags.GetEnumTagValue<BuildingType>("building") == BuildingType.Roof ||
                   tags.GetEnumTagValue<BuildingType>("building:part") == BuildingType.Roof;
        }

        /// <summary>
        /// Returns a value indicating whether the input node is tagged as being an address node.
        /// </summary>
        /// <param name="node">The node.</param>
        /// <returns>A value indicating whether the input node is tagged as being an address node.</returns>
        public static bool IsAddressNode(this Node node)
        {
            // Items tagged "emergency" count as address nodes as well as those with a house
            // number.
            return node.HasTag("addr:housenumber") || node.HasTag("emergency");
        }

        /// <summary>
        /// Finds the landmark type for the input geo.
        /// </summary>
        /// <param name="geo">The OSM item.</param>
        /// <returns>The landmark type for the input geo.</returns>
        public static LandmarkType GetLandmarkType(this OsmGeo geo)
        {
            // A memorial tag takes priority over the tourism, amenity and shop tags.
            if (geo.HasTag("memorial"))
                return LandmarkType.Memorial;

            // Tags are checked in order, and the first value that maps to a known landmark type
            // wins.
            return new[] {"tourism", "amenity", "shop"}.Select(v => geo.GetEnumTagValue<LandmarkType>(v))
                .FirstOrDefault(l => l != LandmarkType.None);
        }

        /// <summary>
        /// Determines whether the input OSM geo refers to a landmark.
        /// </summary>
        /// <param name="geo">The OSM item.</param>
        /// <returns>true if the input OSM geo refers to a landmark, otherwise false.</returns>
        public static bool IsLandmark(this OsmGeo geo)
        {
            // Indoor features and disused post boxes are excluded even if their type is a
            // landmark.
            return geo.GetLandmarkType() != LandmarkType.None &&
                   !geo.IsIndoor() &&
                   geo.GetTagValue("disused:amenity") != "post_box";
        }
        public static bool IsStreet(this OsmGeo geo)
        {
            // Any highway value that is not excluded counts, including values that do not parse
            // into a highway type.
            return geo.HasTag("highway") &&
                   !StreetTypeExclusionList.Contains(geo.GetEnumTagValue<HighwayType>("highway")) &&
                   !ServiceExclusionList.Contains(geo.GetEnumTagValue<ServiceType>("service"));
        }
        private static readonly ISet<HighwayType> StreetTypeExclusionList =
            new HashSet<HighwayType>
            {
                HighwayType.Bridleway,
                HighwayType.Corridor,
                HighwayType.Cycleway,
                HighwayType.Elevator,
                HighwayType.Footway,
                HighwayType.Path,
                HighwayType.Platform,
                HighwayType.Proposed,
                HighwayType.Steps,
            };
        private static readonly ISet<ServiceType> ServiceExclusionList = new HashSet<ServiceType> { ServiceType.ParkingAisle };

        /// <summary>
        /// Determines whether the input OSM geo refers to an area.
        /// </summary>
        /// <param name="geo">The OSM item.</param>
        /// <returns>true if the input OSM geo refers to an area, otherwise false.</returns>
        public static bool IsArea(this OsmGeo geo)
        {
            return geo.IsAreaWithTag("area");
        }

        /// <summary>
        /// Determines whether the input OSM geo refers to an indoor.
        /// </summary>
        /// <param name="geo">The OSM item.</param>
        /// <returns>true if the input OSM geo refers to an indoor, otherwise false.</returns>
        public static bool IsIndoor(this OsmGeo geo)
        {
            return geo.IsAreaWithTag("indoor");
        }

        /// <summary>
        /// Determines whether the relation is tagged as a multipolygon.
        /// </summary>
        /// <param name="relation">The relation.</param>
        /// <returns>A value indicating whether the relation is tagged as a multipolygon.</returns>
        public static bool IsMultipolygon(this Relation relation)
        {
            var relationType = relation.GetEnumTagValue<RelationType>("type");
            return relationType == RelationType.Multipolygon;
        }

        /// <summary>
        /// Gets the maximum facade height of an OSM geo.
        /// </summary>
        /// <param name="buildingPart">The OSM building part item.</param>
        /// <param name="buildingOutline">The OSM building outline item (optional).</param>
        /// <returns>The maximum facade height.</returns>
        public static double GetMaximumFacadeHeight(this OsmGeo buildingPart, OsmGeo buildingOutline = null)
        {
            return GetMaximumFacadeHeight(buildingPart.Tags, buildingOutline?.Tags);
        }
        private static double GetMaximumFacadeHeight(TagsCollectionBase buildingPartTags, TagsCollectionBase buildingOutline = null)
        {
            // Facade height is the total height minus the roof height. For example, height=12 with
            // roof:height=2 gives 10. If no roof tag is present, a roof part uses the minimum roof
            // height of 0.5.
            if (buildingPartTags.TryGetValue("height", out var heightString)
                && TryParseHeight(heightString, out var floatValue))
            {
                var roofHeight = GetRoofHeight(buildingPartTags);
                return floatValue - roofHeight;
            }

            if (buildingPartTags.TryGetValue("building:levels", out var levelsStr)
                && double.TryParse(levelsStr,
                                   NumberStyles.Any,
                                   CultureInfo.InvariantCulture,
                                   out var levels))
            {
                // Each level counts as 2.5. For example, building:levels=4 gives 10. Fractional
                // level counts are accepted.
                return levels * LevelHeight;
            }

            // A roof with no height or level tags gets one level height.
            if (IsTagRoof(buildingPartTags))
                return LevelHeight;

            // A part that has its own "layer" tag does not inherit the outline's height. It falls
            // back to the default floor height instead.
            if (buildingOutline != null && !buildingPartTags.ContainsKey("layer"))
                return GetMaximumFacadeHeight(buildingOutline);

            return DefaultFloorHeight;
        }
        
        
        /// <summary>
        /// Gets the minimum facade height of an OSM geo.
        /// </summary>
        /// <param name="buildingPart">The OSM building part item.</param>
        /// <param name="buildingOutline">The OSM building outline item (optional).</param>
        /// <returns>The minimum facade height.</returns>
        public static double GetMinimumFacadeHeight(this OsmGeo buildingPart, OsmGeo buildingOutline = null)
        {
            return GetMinimumFacadeHeight(buildingPart.Tags, buildingOutline?.Tags);
        }
        private static double GetMinimumFacadeHeight(TagsCollectionBase buildingPartTags, TagsCollectionBase buildingOutline = null)
        {
            if (buildingPartTags.TryGetValue("min_height", out var minHeightString)
                && TryParseHeight(minHeightString, out var minHeight))
            {
                return minHeight;
            }

            if (buildingPartTags.TryGetValue("building:min_level", out var minLevelStr)
                && double.TryParse(minLevelStr,
                                   NumberStyles.Any,
                                   CultureInfo.InvariantCulture,
                                   out var minLevel))
            {
                return minLevel * LevelHeight;
            }

            // A roof part without min_height or building:min_level tags starts at the top of its
            // facade, so its minimum height equals its maximum facade height.
            if (IsTagRoof(buildingPartTags))
                return GetMaximumFacadeHeight(buildingPartTags, buildingOutline);

            if (buildingOutline != null)
            {
                // The outline's tags are copied so that removing a key does not change the
                // caller's collection.
                var outlineTagsCopy = new TagsCollection(buildingOutline);
                // Without the "building" key, an outline tagged building=roof no longer counts as
                // a roof. It therefore falls through to min_height, building:min_level or 0
                // instead of returning its maximum facade height.
                var r = outlineTagsCopy.RemoveKey("building");
                // Passing null stops any further fallback, so the recursion is at most one level
                // deep.
                return GetMinimumFacadeHeight(outlineTagsCopy, null);
            }

            return 0;
        }
        
        
        /// <summary>
        /// Gets the height of the roof of an OSM geo.
        /// </summary>
        /// <param name="buildingPart">The OSM building part item.</param>
        /// <param name="buildingOutline">The OSM building outline item (optional).</param>
        /// <returns>The height of the outline's roof.</returns>
        public static double GetRoofHeight(this OsmGeo buildingPart, OsmGeo buildingOutline = null)
        {
            return GetRoofHeight(buildingPart.Tags, buildingOutline?.Tags);
        }
        private static double GetRoofHeight(TagsCollectionBase buildingPartTags, TagsCollectionBase buildingOutline = null)
        {
            if (buildingPartTags.TryGetValue("roof:height", out var roofHeightString)
                && TryParseHeight(roofHeightString, out var roofHeight))
            {
                return roofHeight;
            }

            if (buildingPartTags.TryGetValue("roof:levels", out var roofLevelsStr)
                && double.TryParse(roofLevelsStr,
                                   NumberStyles.Any,
                                   CultureInfo.InvariantCulture,
                                   out var roofLevels))
            {
                return roofLevels * LevelHeight;
            }

            // A roof part with no roof tags still gets a minimum roof height. This keeps the roof
            // from collapsing to zero.
            if (IsTagRoof(buildingPartTags))
                return MinimumRoofHeight;

            // When the outline is used as a fallback here, its own roof height is read without any
            // further outline.
            if(buildingOutline != null)
                return GetRoofHeight(buildingOutline);

            return 0;
        }
        
        /// <summary>
        /// Tries to get the width of an OSM street item.
        /// </summary>
        /// <param name="street">The OSM geo item.</param>
        /// <returns>The width of the street item.</returns>
        public static double GetWidth(this OsmGeo street)
        {
            var tags = street.Tags;
            // An explicit width tag always wins. It is parsed with the same unit rules as heights,
            // so "5 m" or "0.005 km" both give 5.
            if (tags.TryGetValue("width", out var widthString) && (TryParseHeight(widthString, out var width)))
                return width;

            var isMinorRoad = street.GetEnumTagValue<HighwayType>("highway") is HighwayType.Residential or
                                  HighwayType.Living_Street or
                                  HighwayType.Track;

            if (!tags.TryGetValue("lanes", out var lanesString) || !double.TryParse(lanesString,
                                                                                    NumberStyles.Any,
                                                                                    CultureInfo.InvariantCulture,
                                                                                    out var lanes))
            {
                // If the lane count is missing or unparsable, minor roads and streets tagged with
                // parking:condition get one lane, and all other streets get two.
                lanes = isMinorRoad || street.HasTag("parking:condition") ? 1 : 2;
            }

            var sideWalkWidth = 0.5;
            if (!isMinorRoad)
                sideWalkWidth += 1.5;

            // Lanes are 3 units wide, plus a margin on each side. For example, a residential road
            // with no lanes tag gives 1*3 + 2*0.5 = 4. A primary road with no tags gives 2*3 + 2*2
            // = 10.
            return lanes * 3 + 2 * sideWalkWidth;
        }

        /// <summary>
        /// Gets the OSM geo's node ids.
        /// </summary>
        /// <param name="geo">The OSM geo item.</param>
        /// <param name="wayMap">The geo item's map.</param>
        public static long[] GetNodes(this OsmGeo geo, IReadOnlyDictionary<long, Way> wayMap)
        {
            // Kinds of geo other than node, way and relation give an empty array.
            return geo switch
            {
                Node n => n.GetNodes(),
                Way w => w.GetNodes(),
                Relation r => r.GetNodes(wayMap),
                _ => new long[0]
            };
        }
        /// <summary>
        /// Gets the nodes of the node OSM geo.
        /// </summary>
        /// <param name="node">The OSM node item.</param>
        public static long[] GetNodes(this Node node)
        {
            // A node without an id gives an empty array instead of throwing.
            return node.Id == null ? new long[0] : new []{ (long) node.Id };
        }

        /// <summary>
        /// Gets the nodes of the way OSM geo.
        /// </summary>
        /// <param name="way">The OSM way item.</param>
        public static long[] GetNodes(this Way way)
        {
            return way.Nodes;
        }

        /// <summary>
        /// Gets the node ids of the relation OSM geo.
        /// </summary>
        /// <param name="relation">The OSM relation item.</param>
        /// <param name="wayMap">The OSM item's map.</param>
        public static long[] GetNodes(this Relation relation, IReadOnlyDictionary<long, Way> wayMap)
        {
            // Only multipolygon relations give node ids. Every other relation type gives an empty
            // array.
            if (relation.GetEnumTagValue<RelationType>("type") != RelationType.Multipolygon)
                return new long[0];

            // Only inner and outer members are used. Members missing from wayMap are skipped
            // silently, and the node ids of all ways are joined in member order, so shared
            // endpoints can appear more than once.
            return relation.Members
                           .Where(m => m.GetRole() is RelationRole.Inner or RelationRole.Outer)
                           .Select(m =>
                           {
                               wayMap.TryGetValue(m.Id, out var way);
                               return way;
                           })
                           .Where(w => w != null)
                           .SelectMany(w => w.GetNodes(wayMap))
                           .ToArray();
        }

        /// <summary>
        /// Gets the value of the "name" tag of the input OSM item.
        /// </summary>
        /// <param name="geo">The input OSM item.</param>
        /// <returns>The value of the "name" tag of the input OSM item.</returns>
        public static string GetName(this OsmGeo geo)
        {
            return geo.GetTagValue("name");
        }

        /// <summary>
        /// Determines whether the specified geo has a name.
        /// </summary>
        /// <param name="geo">The geo.</param>
        /// <returns>A value indicating whether the specified geo has a name.</returns>
        public static bool HasName(this OsmGeo geo)
        {
            return !string.IsNullOrEmpty(geo.GetName());
        }

        /// <summary>
        /// Gets the name translation values of a geo.
        /// </summary>
        /// <param name="osmGeo">The <see cref="OsmGeo"/> item.</param>
        /// <param name="defaultLanguage">The default language ("name" contained in the data).</param>
        public static IDictionary<CultureInfo, string> GetNameTranslationData(this OsmGeo osmGeo, CultureInfo defaultLanguage = null)
        {
            var result = new Dictionary<CultureInfo, string>();

            // Only keys with the "name:" prefix, such as "name:xx", reach the culture lookup.
            foreach (var tag in osmGeo.Tags.Where(t => t.Key.StartsWith("name:")))
                if (TryGetCultureInfoTag(tag, out var entry))
                    result[entry.Item1] = entry.Item2;

            // The plain "name" value fills in the default language only when no entry exists for
            // it yet, so a translation already found for that culture is kept.
            if (defaultLanguage != null && !result.ContainsKey(defaultLanguage))
            {
                if (osmGeo.Tags.TryGetValue("name", out var name))
                    result[defaultLanguage] = name;
            }

            return result;
        }
        
        /// <summary>
        /// Tries to extract a culture info tag.
        /// </summary>
        /// <param name="tag">The tag.</param>
        /// <param name="value">The language.</param>
        /// <returns>A value indicating whether the language extraction has been successful.</returns>
        private static bool TryGetCultureInfoTag(Tag tag, out ValueTuple<CultureInfo, string> value)
        {
            // The culture is looked up from the part of the key after its last colon, or from the
            // whole key if there is no colon.
            var success = CultureCodes.TryGetCultureInfo(tag.Key.Split(':').Last(), out var culture);
            value = (culture, tag.Value);
            return success;
        }

        /// <summary>
        /// Gets a tag's string value.
        /// </summary>
        /// <param name="geo">The OSM geo item.</param>
        /// <param name="stringValue">The tag string value.</param>
        /// <returns>The tag's string value.</returns>
        public static string GetTagValue(this OsmGeo geo, string stringValue)
        {
            return GetTagValue(geo.Tags, stringValue);
        }
        private static string GetTagValue(TagsCollectionBase tags, string stringValue)
        {
            string result = null;
            // A geo with no tag collection gives null instead of throwing.
            tags?.TryGetValue(stringValue, out result);
            return result;
        }
        
        /// <summary>
        /// Gets a tag's enum value.
        /// </summary>
        /// <param name="geo">The OSM geo item.</param>
        /// <param name="stringValue">The tag string value.</param>
        /// <returns>The tag's enum value.</returns>
        public static TEnum GetEnumTagValue<TEnum>(this OsmGeo geo, string stringValue) where TEnum : struct
        {
            return GetEnumTagValue<TEnum>(geo.Tags, stringValue);
        }
        private static TEnum GetEnumTagValue<TEnum>(TagsCollectionBase tags, string stringValue) where TEnum : struct
        {
            // The tag value has its colons removed and is matched case-insensitively. A value that
            // is missing or unparsable gives the default value of TEnum.
            Enum.TryParse(GetTagValue(tags, stringValue)?.Replace(":", string.Empty), true, out TEnum result);
            return result;
        }

        /// <summary>
        /// Gets the <see cref="IGeometry"/> of the way.
        /// </summary>
        /// <param name="building">The way.</param>
        /// <param name="nodeMap">The node map.</param>
        /// <param name="wayMap">The way map.</param>
        /// <returns>The <see cref="IGeometry"/> representing the way.</returns>
        public static IGeometry GetPolygon(this OsmGeo building,
            IReadOnlyDictionary<long, dvec3> nodeMap,
            IReadOnlyDictionary<long, Way> wayMap)
        {
            // Only relations and ways give geometry. Nodes give null.
            return building switch
            {
                Relation r => r.GetPolygon(nodeMap, wayMap),
                Way w => w.GetPolygon(nodeMap),
                _ => null,
            };
        }

        /// <summary>
        /// Gets the <see cref="IGeometry"/> of the way.
        /// </summary>
        /// <param name="way">The way.</param>
        /// <param name="nodeMap">The node map.</param>
        /// <returns>The <see cref="IGeometry"/> representing the way.</returns>
        public static IGeometry GetPolygon(this Way way, IReadOnlyDictionary<long, dvec3> nodeMap)
        {
            // An empty way makes First() below throw, because that test runs before the length
            // check.
            var coordinates = way.Nodes.Select(id =>
            {
                // The indexer throws if a node id of the way is missing from nodeMap, so every
                // node the way references must be loaded first.
                var node = nodeMap[id];
                return new Coordinate(node.x, node.y);
            }).ToArray();
            
            // Only closed ways that are not plain streets become polygons
            if (way.IsStreet() && !way.IsArea() ||
                !coordinates.First().Equals2D(coordinates.Last()) ||
                coordinates.Length < 4) return new LineString(coordinates);
            // This line is reached only for closed rings of at least four coordinates, the
            // smallest count a LinearRing accepts (three corners plus the repeated first point).
            var result = new Polygon(new LinearRing(coordinates));
            // A self-intersecting outline is rebuilt with a zero-width buffer, so the result may
            // be a different polygon type or a multipolygon instead of the plain ring that was
            // read.
            return result.IsValid ? result : result.Buffer(0);
        }

        /// <summary>
        /// Gets the <see cref="IGeometry"/> of the bounding box.
        /// </summary>
        /// <param name="boundingBox">The bounding box.</param>
        /// <returns>The <see cref="IGeometry"/> representing the bounding box.</returns>
        public static IGeometry GetPolygon(this BoundingBox boundingBox)
        {
            var coordinates = boundingBox.GetPolygonNodes().Select(
                position =>
                {
                    // The latitude is taken from y and the longitude from x, and positions are
                    // relative to the box center at height 0.
                    var v = CoordinateConverter.GeographicToRelativePosition(boundingBox.Center, position.y,
                        position.x, 0);
                    return new Coordinate(v.x, v.y);
                }).ToList();

            // The first coordinate is repeated at the end to close the ring, as LinearRing
            // requires.
            coordinates.Add(coordinates[0]);
            return new Polygon(new LinearRing(coordinates.ToArray()));
        }

        /// <summary>
        /// Tries to join the ways of the relation members into closed rings.
        /// </summary>
        /// <param name="relationMembers">The relation members.</param>
        /// <param name="nodeMap">The node map.</param>
        /// <param name="wayMap">The way map.</param>
        /// <param name="rings">The resulting rings, or null if they could not be built.</param>
        /// <returns>A value indicating whether all ways could be joined into valid rings.</returns>
        private static bool TryTransformToRings(
            IEnumerable<RelationMember> relationMembers,
            IReadOnlyDictionary<long, dvec3> nodeMap,
            IReadOnlyDictionary<long, Way> wayMap,
            out List<ILinearRing> rings)
        {
            // Each member id is looked up as a way. A member that is not in wayMap, including any
            // node or relation member, makes the whole transformation fail.
            var ways = relationMembers.Select(m =>
            {
                wayMap.TryGetValue(m.Id, out var item);
                return item;
            }).ToList();

            if (ways.Any(w => w == null))
            {
                rings = null;
                return false;
            }

            // A way is removed from this set when it starts a ring or is joined onto one. The
            // outer loop skips ways that were already used, so each way ends up in at most one
            // ring.
            var remainingWays = new HashSet<Way>(ways);
            var ringList = new List<ILinearRing>();

            foreach (var way in ways)
            {
                // If any way cannot be closed into a ring, the whole call fails and returns no
                // partial rings.
                if (remainingWays.Remove(way) && !TryAddRing(way.Nodes.ToList()))
                {
                    rings = null;
                    return false;
                }
            }

            rings = ringList;
            return true;

            // This works by backtracking. The chain grows at its last node by a way that starts or
            // ends there, and a way that ends there is reversed first. If the recursion fails,
            // that way is put back and the next candidate is tried.
            bool TryAddRing(List<long> ringNodes)
            {
                // Already a ring
                if (ringNodes.First() == ringNodes.Last())
                {
                    // The ring must pass LinearRing validity. A chain that closes on itself but
                    // crosses itself is rejected, and the search goes on.
                    var ring = new LinearRing(ringNodes
                                             .Select(id =>
                                              {
                                                  var node = nodeMap[id];
                                                  return new Coordinate(node.x, node.y);
                                              })
                                             .ToArray());

                    if (!ring.IsValid) return false;

                    ringList.Add(ring);
                    return true;
                }

                // Can we grow the ring?
                foreach (var currentWay in remainingWays.ToList())
                {
                    var currentWayNodes = currentWay.Nodes;
                    List<long> nodes;
                    // The shared node is skipped so it does not appear twice. For example, 1-2-3
                    // joined with 3-4-1 gives 1-2-3-4-1.
                    if (currentWayNodes.First() == ringNodes.Last())
                        nodes = ringNodes.Concat(currentWayNodes.Skip(1)).ToList();
                    else if (currentWayNodes.Last() == ringNodes.Last())
                        nodes = ringNodes.Concat(currentWayNodes.Reverse().Skip(1)).ToList();
                    else
                        continue;

                    var r = remainingWays.Remove(currentWay);
                    // A true result here means the rest of the chain closed into a ring. The
                    // borrowed way stays removed so that no later ring reuses it.
                    if (TryAddRing(nodes)) return true;
                    // The way goes back into the set so a different branch can try it.
                    var r2 = remainingWays.Add(currentWay);
                }

                // The chain could not be extended at its open end.
                return false;
            }
        }

        /// <summary>
        /// Transforms the input <see cref="OsmGeo"/> node into a <see cref="dvec3"/> position.
        /// </summary>
        /// <param name="node">The node.</param>
        /// <param name="center">The center position.</param>
        /// <returns>The position of the node relative to the specified center.</returns>
        public static dvec3 GetRelativePositionTo(this Node node, dvec2 center)
        {
            // A null node is placed at latitude 0 and longitude 0 instead of throwing.
            return CoordinateConverter.GeographicToRelativePosition(center, node?.Latitude ?? 0, node?.Longitude ?? 0, 0);
        }
        #endregion
        #region Private Methods

        /// <summary>
        /// Tries to parse the input string that describes a height.
        /// </summary>
        /// <param name="heightString">Input string (takes the form of e.g. <code>300 m</code>).</param>
        /// <param name="height">The resulting height.</param>
        /// <returns>Value indicating whether the parsing has been successful.</returns>
        private static bool TryParseHeight(string heightString, out double height)
        {
            // Plain numbers are taken as they are, in the invariant culture. For example, "12.5"
            // gives 12.5.
            if (double.TryParse(heightString, NumberStyles.Any, CultureInfo.InvariantCulture, out height))
                return true;
            
            // A failure inside the regex or conversion path is swallowed, and the result is then
            // reported as not parsed with a height of 0.
            try
            {
                var distanceMatch = DistanceRegex.Match(heightString);
                if (distanceMatch.Success)
                {
                    if (double.TryParse(distanceMatch.Groups[1].Value, NumberStyles.Any, CultureInfo.InvariantCulture,
                                        out var dh))
                    {
                        // Only m, km, mi and nm are converted. For example, "2 mi" gives 3218.688
                        // and "1 nm" gives 1852. Any other unit the pattern matches falls through
                        // to the feet and inches form below.
                        switch (distanceMatch.Groups[2].Value)
                        {
                            case "m":
                                height = dh;
                                return true;
                            case "km":
                                height = dh * 1000;
                                return true;
                            case "mi":
                                height = dh * 1609.344;
                                return true;
                            case "nm":
                                height = dh * 1852;
                                return true;
                            default:
                                break;
                        }
                    }
                }
                
                // The feet and inches form needs both numbers. For example, "6'2" parses, but "6'"
                // on its own does not match this pattern.
                var ftInMatch = HeightFtInRegex.Match(heightString);

                if (ftInMatch.Success &&
                    double.TryParse(ftInMatch.Groups[1].Value,
                                    NumberStyles.Any,
                                    CultureInfo.InvariantCulture,
                                    out var feet) &&
                    double.TryParse(ftInMatch.Groups[2].Value,
                                    NumberStyles.Any,
                                    CultureInfo.InvariantCulture,
                                    out var inches))
                {
                    height = feet.Feet() + inches.Inches();
                    return true;
                }
            }
            catch
            {
                // ignored
            }

            height = 0;
            return false;
        }

        /// <summary>
        /// Determines whether the input item is tagged with the specified tag.
        /// </summary>
        /// <param name="geo">The OSM item.</param>
        /// <param name="tagName">The tag name.</param>
        /// <returns>A value indicating whether the input item is tagged with the specified tag.</returns>
        public static bool HasTag(this OsmGeo geo, string tagName)
        {
            return geo.Tags?.ContainsKey(tagName) ?? false;
        }

        private static bool IsAreaWithTag(this OsmGeo geo, string valueName)
        {
            var bval = geo.GetTagValue(valueName);
            // A tag counts as set unless it is missing, empty or "no". For example, building=yes
            // and building=house both count.
            return bval is not (null or "" or "no");
        }

        /// <summary>
        /// Gets the id of the OSM geo.
        /// </summary>
        /// <param name="geo">The OSM geo item.</param>
        /// <returns>The id of the OSM geo item.</returns>
        public static long GetId(this OsmGeo geo)
        {
            // The cast throws if the geo has no id.
            return (long)geo.Id;
        }

        /// <summary>
        /// Gets the <see cref="RelationRole"/> of the relation.
        /// </summary>
        /// <param name="relation">The relation.</param>
        /// <returns>The relation's <see cref="RelationRole"/>.</returns>
        public static RelationRole GetRole(this RelationMember relation)
        {
            // A role that is missing or not recognised maps to RelationRole.None.
            return System.Enum.TryParse(relation.Role, true, out RelationRole role) ? role : RelationRole.None;
        }

        #endregion
    }
}
