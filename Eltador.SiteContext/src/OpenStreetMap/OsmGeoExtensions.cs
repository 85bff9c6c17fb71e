/*
 * Classifies OpenStreetMap elements by their tags (building, building part, roof, street,
 * landmark, underground) and estimates facade heights, roof heights and street widths in metres,
 * using tags where present and defaults otherwise. It also collects node ids, builds
 * NetTopologySuite geometries from node-position and way lookups, and reads names with
 * per-language translations. Tag reads go through GetTagValue and GetEnumTagValue, which yield
 * null or default(TEnum) for missing or unparsable values. Length tags go through TryParseLength.
 * Height estimates fall back from explicit tags to level counts, then to roof defaults, then to
 * the building outline's tags.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Eltador.SiteContext.DataTypes;
using Eltador.SiteContext.Extensions;
using Eltador.SiteContext.Geocoding;
using Eltador.UnitConversion;
using GlmSharp;
using NetTopologySuite.Geometries;
using OsmSharp;
using OsmSharp.Tags;

namespace Eltador.SiteContext.OpenStreetMap
{
  public static partial class OsmGeoExtensions
  {
    /// <summary>
    /// Metres assumed per storey when only level counts exist; also the facade height of an
    /// untagged roof part, and tripled for an untagged building.
    /// </summary>
    private const double DefaultLevelHeight = 2.5;
    /// <summary>
    /// Roof height for a part tagged as a roof that has neither roof:height nor roof:levels.
    /// </summary>
    private const double DefaultFreestandingRoofThickness = 0.5;

    /// <summary>
    /// Matches a number, one space and a unit, e.g. "2 km"; group 1 is the number text and group 2
    /// the unit.
    /// </summary>
    private static readonly Regex SingleLengthUnitRegex = new Regex(@"^(.*) (m|km|mi|nmi)$");
    /// <summary>
    /// Matches feet and inches such as 10'6": group 1 is the text before the apostrophe and group 2
    /// the text before the closing quote.
    /// </summary>
    private static readonly Regex ImperialLengthUnitsRegex = new Regex(@"^(.*)'(.*)\""$");

    public static bool IsUnderground(this OsmGeo geo)
    {
      // && binds tighter than ||, so a numeric level below zero is one alternative; non-numeric
      // level values fail TryParse and add nothing.
      return GetTagValue(geo, "tunnel") == "yes" ||
             HasTag(geo, "subway") ||
             int.TryParse(GetTagValue(geo, "level"), out int level) && level < 0;
    }

    public static bool IsBuilding(this OsmGeo geo)
    {
      // Reads as (affirmative building and no ruins tag) or landmark-as-building, so an
      // archaeological site or ruins landmark is a building even without a building tag.
      return HasAffirmativeTag(geo, "building") &&
             !HasTag(geo, "ruins") ||
             geo.IsLandmarkAsBuilding();
    }

    public static bool IsBuildingPart(this OsmGeo geo)
    {
      // A ruins-tagged element is a part only when its landmark type does not already make it a
      // building, so IsBuilding and IsBuildingPart split ruins between them.
      return HasAffirmativeTag(geo, "building:part") ||
             HasTag(geo, "ruins") && !geo.IsLandmarkAsBuilding();
    }

    public static bool IsRoof(this OsmGeo geo)
    {
      return IsRoof(geo.Tags);
    }

    private static bool IsRoof(TagsCollectionBase tags)
    {
      // Parsing ignores case and underscores, so building=roof matches on either key.
      return GetEnumTagValue<BuildingType>(tags, "building") == BuildingType.Roof ||
             GetEnumTagValue<BuildingType>(tags, "building:part") == BuildingType.Roof;
    }

    public static bool IsAddressNode(this Node node)
    {
      return HasTag(node, "addr:street") || HasTag(node, "addr:housenumber");
    }

    public static LandmarkType GetLandmarkType(this OsmGeo geo)
    {
      // Any memorial tag wins whatever its value; otherwise the first of the three keys that
      // parses to a type other than None is used, else default(LandmarkType).
      if (HasTag(geo, "memorial"))
        return LandmarkType.Memorial;

      return new[] { "amenity", "artwork_type", "historic" }
             .Select(t => geo.GetEnumTagValue<LandmarkType>(t))
             .FirstOrDefault(v => v != LandmarkType.None);
    }

    public static bool IsLandmark(this OsmGeo geo)
    {
      // Splash-pad fountains are excluded even when their landmark type matches.
      return geo.GetLandmarkType() != LandmarkType.None &&
             !geo.IsIndoor() &&
             geo.GetTagValue("fountain") != "splash_pad";
    }

    public static bool IsLandmarkAsBuilding(this OsmGeo geo)
    {
      var type = geo.GetLandmarkType();
      return type == LandmarkType.ArchaeologicalSite ||
             type == LandmarkType.Ruins;
    }

    public static bool IsStreet(this OsmGeo geo)
    {
      // A highway tag is required; foot, cycle, stair, platform and proposed types and parking
      // aisles are rejected.
      return geo.HasTag("highway") &&
             !ExcludedHighwayType.Contains(geo.GetEnumTagValue<HighwayType>("highway")) &&
             !ExcludedServiceTypes.Contains(geo.GetEnumTagValue<ServiceType>("service"));
    }

    public static bool IsArea(this OsmGeo geo)
    {
      return geo.HasAffirmativeTag("area");
    }

    public static bool IsIndoor(this OsmGeo geo)
    {
      return geo.HasAffirmativeTag("indoor");
    }

    public static bool IsMultipolygon(this Relation relation)
    {
      return relation.GetEnumTagValue<RelationType>("type") == RelationType.Multipolygon;
    }

    private static readonly ISet<HighwayType> ExcludedHighwayType = new HashSet<HighwayType>
    {
      HighwayType.Bridleway, HighwayType.Corridor, HighwayType.Cycleway, HighwayType.Elevator,
      HighwayType.Footway, HighwayType.Path, HighwayType.Platform, HighwayType.Proposed, HighwayType.Steps
    };

    private static readonly ISet<ServiceType> ExcludedServiceTypes = new HashSet<ServiceType>
    {
      ServiceType.ParkingAisle
    };

    public static double GetMaximumFacadeHeight(this OsmGeo buildingPart, OsmGeo buildingOutline = null)
    {
      return GetMaximumFacadeHeight(buildingPart.Tags, buildingOutline?.Tags);
    }

    private static double GetMaximumFacadeHeight(TagsCollectionBase buildingPartTags,
      TagsCollectionBase buildingOutlineTags = null)
    {
      // Wall height is total height minus roof height, e.g. height=12 with roof:height=3 gives 9;
      // the roof is read from the part's own tags only.
      if (buildingPartTags.TryGetValue("height", out string heightValue) &&
          TryParseLength(heightValue, out double height))
      {
        double roofHeight = GetRoofHeight(buildingPartTags);
        return height - roofHeight;
      }

      if (buildingPartTags.TryGetValue("building:levels", out string buildingLevelsValue) &&
          TryParseDouble(buildingLevelsValue, out double buildingLevels))
      {
        // e.g. building:levels=4 gives 10 m.
        return buildingLevels * DefaultLevelHeight;
      }

      if (IsRoof(buildingPartTags))
        return DefaultLevelHeight;

      // The outline is used only when the part has no level tag; the recursive call passes no
      // outline, so it falls back at most one step.
      if (buildingOutlineTags != null && !buildingPartTags.ContainsKey("level"))
        return GetMaximumFacadeHeight(buildingOutlineTags);

      // Three default storeys, 7.5 m.
      return DefaultLevelHeight * 3;
    }

    public static double GetMinimumFacadeHeight(this OsmGeo buildingPart, OsmGeo buildingOutline = null)
    {
      return GetMinimumFacadeHeight(buildingPart.Tags, buildingOutline?.Tags);
    }

    private static double GetMinimumFacadeHeight(TagsCollectionBase buildingPartTags,
      TagsCollectionBase buildingOutlineTags = null)
    {
      if (buildingPartTags.TryGetValue("min_height", out string minHeightValue) &&
          TryParseLength(minHeightValue, out double minHeight))
      {
        return minHeight;
      }

      if (buildingPartTags.TryGetValue("building:min_level", out string minLevelValue) &&
          TryParseDouble(minLevelValue, out double minLevel))
      {
        // e.g. building:min_level=2 puts the base at 5 m.
        return minLevel * DefaultLevelHeight;
      }

      // A roof part with no minimum tags starts at its own maximum facade height, so its walls
      // have zero height.
      if (IsRoof(buildingPartTags))
        return GetMaximumFacadeHeight(buildingPartTags, buildingOutlineTags);

      if (buildingOutlineTags != null)
      {
        // Works on a copy without "building" so IsRoof does not match building=roof from the
        // outline, and the caller's outline tags stay untouched.
        TagsCollectionBase minimumHeightTags = new TagsCollection(buildingOutlineTags);
        minimumHeightTags.RemoveKey("building");
        return GetMinimumFacadeHeight(minimumHeightTags);
      }

      // With nothing else to go on, the part starts at ground level.
      return 0;
    }

    public static double GetRoofHeight(this OsmGeo buildingPart, OsmGeo buildingOutline = null)
    {
      return GetRoofHeight(buildingPart.Tags, buildingOutline?.Tags);
    }

    private static double GetRoofHeight(TagsCollectionBase buildingPartTags, TagsCollectionBase buildingOutlineTags = null)
    {
      if (buildingPartTags.TryGetValue("roof:height", out string roofHeightValue) &&
          TryParseLength(roofHeightValue, out double roofHeight))
      {
        return roofHeight;
      }

      if (buildingPartTags.TryGetValue("roof:levels", out string roofLevelsValue) &&
          TryParseDouble(roofLevelsValue, out double roofLevels))
      {
        // e.g. roof:levels=1 gives 2.5 m.
        return roofLevels * DefaultLevelHeight;
      }

      if (IsRoof(buildingPartTags))
        return DefaultFreestandingRoofThickness;

      // The roof height falls back to the outline's tags, one level deep only.
      if (buildingOutlineTags != null)
        return GetRoofHeight(buildingOutlineTags);

      return 0;
    }

    public static double GetWidth(this OsmGeo street)
    {
      TagsCollectionBase tags = street.Tags;

      // An explicit width tag wins; it may carry a unit, as TryParseLength accepts.
      if (tags.TryGetValue("width", out string widthValue) &&
          TryParseLength(widthValue, out double width))
      {
        return width;
      }

      bool isOneWay;
      HighwayType highwayType = street.GetEnumTagValue<HighwayType>("highway");
      // Service, pedestrian and track ways are treated as one lane without a centre marking.
      switch (highwayType)
      {
        case HighwayType.Service:
        case HighwayType.Pedestrian:
        case HighwayType.Track:
          isOneWay =
            true; // Didn't consider it correct to always assume that such street segments are two-lane two-way streets.
          break;
        default:
          isOneWay = false;
          break;
      }

      if (!tags.TryGetValue("lanes", out string lanesValue) || !TryParseDouble(lanesValue, out double lanes))
        lanes = isOneWay || street.HasAffirmativeTag("oneway") ? 1 : 2;

      // Margin of 0.5 m on each side; two-way roads get 2.0 m per side.
      double roadMarkingWidth = 0.5;
      if (!isOneWay)
        roadMarkingWidth += 1.5; // Each two-way road has a center road marking additionally.

      // e.g. untagged residential: 2*3 + 2*2.0 = 10 m; service way: 1*3 + 2*0.5 = 4 m; oneway=yes
      // primary road: 1*3 + 2*2.0 = 7 m.
      return lanes * 3 + 2.0 * roadMarkingWidth;
    }

    public static long[] GetNodes(this OsmGeo geo, IReadOnlyDictionary<long, Way> wayMap)
    {
      // Element types other than node, way and relation yield an empty array.
      switch (geo)
      {
        case Node node:
          return GetNodes(node);
        case Way way:
          return GetNodes(way);
        case Relation relation:
          return GetNodes(relation, wayMap);
        default:
          return new long[0];
      }
    }

    public static long[] GetNodes(this Node node)
    {
      return node.Id == null
        ? new long[0]
        : new[] { node.Id.Value };
    }

    public static long[] GetNodes(this Way way)
    {
      return way.Nodes;
    }

    public static long[] GetNodes(this Relation relation, IReadOnlyDictionary<long, Way> wayMap)
    {
      // Only multipolygon relations contribute nodes.
      if (relation.GetEnumTagValue<RelationType>("type") != RelationType.Multipolygon)
        return new long[0];

      // Keeps inner and outer members found in wayMap and skips the rest; their node ids are
      // concatenated in member order, keeping shared endpoints as duplicates.
      IEnumerable<Way> relationMemberWays = relation.Members.Where(m =>
                {
                  RelationRole role = m.GetRole();
                  return role == RelationRole.Inner || role == RelationRole.Outer;
                })
                .Select(m =>
                {
                  wayMap.TryGetValue(m.Id, out Way way);
                  return way;
                })
                .Where(way => way != null);

      return relationMemberWays.SelectMany(way => way.GetNodes(wayMap)).ToArray();
    }

    public static string GetName(this OsmGeo geo)
    {
      return geo.GetTagValue("name");
    }

    public static bool HasName(this OsmGeo geo)
    {
      return !string.IsNullOrEmpty(geo.GetName());
    }

    public static IDictionary<CultureInfo, string> GetNameTranslationData(this OsmGeo osmGeo, CultureInfo defaultLanguage = null)
    {
      var nameTranslationData = new Dictionary<CultureInfo, string>();

      // Takes keys such as "name:de"; keys with an underscore, such as "old_name:de", are skipped,
      // and a later key with the same language overwrites an earlier one.
      foreach (Tag tag in osmGeo.Tags.Where(t => t.Key.Contains("name:") && !t.Key.Contains("_")))
      {
        if (TryGetLanguageToTranslationPair(tag, out var languageToTranslationPair))
          nameTranslationData[languageToTranslationPair.Language] = languageToTranslationPair.Translation;
      }

      // The plain name fills the default language only if no explicit translation for it was
      // found.
      if (defaultLanguage != null && !nameTranslationData.ContainsKey(defaultLanguage) &&
          osmGeo.Tags.TryGetValue("name", out string defaultName))
      {
        nameTranslationData[defaultLanguage] = defaultName;
      }

      return nameTranslationData;
    }

    private static bool TryGetLanguageToTranslationPair(Tag tag, out (CultureInfo Language, string Translation) languageToTranslationPair)
    {
      // The language code is the text after the last colon; the pair is filled even on failure,
      // but the caller uses it only on success.
      bool result = CultureInfoHelper.TryGetCultureInfo(tag.Key.Split(':').Last(), out CultureInfo language);
      languageToTranslationPair = (language, tag.Value);
      return result;
    }

    public static string GetTagValue(this OsmGeo geo, string stringValue)
    {
      return GetTagValue(geo.Tags, stringValue);
    }

    private static string GetTagValue(TagsCollectionBase tags, string stringValue)
    {
      string value = null;
      // A null tag collection or missing key leaves the result null.
      tags?.TryGetValue(stringValue, out value);

      return value;
    }

    public static TEnum GetEnumTagValue<TEnum>(this OsmGeo geo, string stringValue) where TEnum : struct
    {
      return GetEnumTagValue<TEnum>(geo.Tags, stringValue);
    }

    private static TEnum GetEnumTagValue<TEnum>(TagsCollectionBase tags, string stringValue) where TEnum : struct
    {
      // Underscores are removed and case is ignored, so "parking_aisle" parses as ParkingAisle;
      // missing or unknown values give default(TEnum).
      Enum.TryParse(GetTagValue(tags, stringValue)?.Replace("_", string.Empty), true, out TEnum parsedValue);

      return parsedValue;
    }

    public static Geometry GetPolygon(this OsmGeo building, IReadOnlyDictionary<long, dvec3> nodeMap, IReadOnlyDictionary<long, Way> wayMap)
    {
      // Only ways and relations produce geometry; other elements give null.
      switch(building)
      {
        case Relation relation:
          return GetPolygon(relation, nodeMap, wayMap);
        case Way way:
          return GetPolygon(way, nodeMap);
        default:
          return null;
      }
    }

    public static Geometry GetPolygon(this Way way, IReadOnlyDictionary<long, dvec3> nodeMap)
    {
      // Every node id must be in nodeMap, otherwise the indexer throws KeyNotFoundException.
      Coordinate[] coordinates = way.Nodes.Select(id =>
                                    {
                                      dvec3 position = nodeMap[id];
                                      return new Coordinate(position.x, position.y);
                                    })
                                    .ToArray();

      // Non-streets and area-tagged streets become polygons when closed with at least four
      // coordinates (a triangle plus its repeated start); anything else becomes a LineString.
      if (!way.IsStreet() || way.IsArea())
      {
        if (coordinates.First().Equals2D(coordinates.Last()) && coordinates.Length >= 4)
        {
          var polygon = new Polygon(new LinearRing(coordinates));

          // A zero-width buffer is the usual NTS way to repair an invalid polygon, e.g. a
          // self-intersection, and may return a MultiPolygon.
          return polygon.IsValid ? polygon : polygon.Buffer(0.0);
        }
      }

      return new LineString(coordinates);
    }

    public static Geometry GetPolygon(this BoundingBox boundingBox)
    {
      dvec2 origin = boundingBox.Center;

      // Corners are converted to positions relative to the box centre, passing y as latitude and x
      // as longitude.
      var coordinates = boundingBox.GetPolygonNodes()
                                        .Select(v => CoordinateConverter.GeographicToRelativePosition(origin, v.y, v.x))
                                        .Select(v => new Coordinate(v.x, v.y))
                                        .ToList();

      // A LinearRing needs its last coordinate to equal its first.
      coordinates.Add(coordinates[0]);

      return new Polygon(new LinearRing(coordinates.ToArray()));
    }

    /// <summary>
    /// Joins member ways into closed rings by depth-first search. Each unused way starts a chain,
    /// and any remaining way sharing the chain's end node extends it, reversed if needed, with
    /// backtracking on dead ends until the chain closes into a valid ring.
    /// </summary>
    private static bool TryCombineCurves(
      IEnumerable<RelationMember> members,
      IReadOnlyDictionary<long, dvec3> nodeMap,
      IReadOnlyDictionary<long, Way> wayMap,
      out List<LinearRing> rings)
    {
      var ways = members.Select(m =>
                          {
                            wayMap.TryGetValue(m.Id, out Way way);
                            return way;
                          })
                        .ToList();

      // It is all or nothing: one member absent from wayMap fails the whole combination.
      if (ways.Any(way => way == null))
      {
        rings = null;
        return false;
      }

      // Ways consumed by a ring are removed here, so each way belongs to one ring at most.
      var availableWays = new HashSet<Way>(ways);
      var collectedRings = new List<LinearRing>();

      bool TryFindPolyline(List<long> currentNodes)
      {
        // A chain is closed when it ends on its start node; a way that is already closed becomes a
        // ring on its own.
        if (currentNodes.First() == currentNodes.Last())
        {
          var ring = new LinearRing(
            currentNodes.Select(id =>
                        {
                          dvec3 position = nodeMap[id];
                          return new Coordinate(position.x, position.y);
                        })
                        .ToArray());

          if (ring.IsValid)
          {
            collectedRings.Add(ring);
            return true;
          }

          // An invalid ring makes the caller try another continuation.
          return false;
        }

        // Iterates a snapshot because the set is modified during recursion.
        foreach (Way w in availableWays.ToList())
        {
          long[] nodes = w.Nodes;

          List<long> newNodes;
          if (nodes.First() == currentNodes.Last())
          {
            // Skip(1) drops the shared node, e.g. chain [1,2,3] plus way [3,4,1] gives
            // [1,2,3,4,1].
            newNodes = currentNodes.Concat(nodes.Skip(1)).ToList();
          }
          else if (nodes.Last() == currentNodes.Last())
          {
            // A way matching at its far end is reversed, e.g. [1,4,3] is appended as 4,1.
            newNodes = currentNodes.Concat(nodes.Reverse().Skip(1)).ToList();
          }
          else
          {
            continue;
          }

          // The way is removed before recursing and restored if that branch fails.
          availableWays.Remove(w);
          if (TryFindPolyline(newNodes))
            return true;

          availableWays.Add(w);
        }

        return false;
      }

      foreach (Way way in ways)
      {
        // Ways already used by an earlier ring are skipped.
        if (!availableWays.Remove(way))
          continue;

        if (!TryFindPolyline(way.Nodes.ToList()))
        {
          rings = null;
          return false;
        }
      }

      rings = collectedRings;
      return true;
    }

    public static dvec3 GetRelativePositionTo(this Node node, dvec2 center)
    {
      // A null node is placed at latitude 0, longitude 0 relative to the centre.
      return CoordinateConverter.GeographicToRelativePosition(center, node?.Latitude ?? 0, node?.Longitude ?? 0);
    }

    private static bool TryParseLength(string input, out double length)
    {
      // A bare number is taken as metres.
      if (TryParseDouble(input, out length))
        return true;

      try
      {
        // e.g. "1.5 km" gives 1500 and "2 mi" gives 3218.688.
        Match singleUnitMatch = SingleLengthUnitRegex.Match(input);
        if (singleUnitMatch.Success && TryParseDouble(singleUnitMatch.Groups[1].Value, out double singleUnitValue))
        {
          string unit = singleUnitMatch.Groups[2].Value;
          switch (unit)
          {
            case "m":
              length = singleUnitValue;
              break;
            case "km":
              length = singleUnitValue * 1000.0;
              break;
            case "mi":
              length = singleUnitValue * 1609.344;
              break;
            case "nmi":
              length = singleUnitValue * 1852.0;
              break;
            default:
              throw new NotImplementedException();
          }

          return true;
        }

        Match imperialMatch = ImperialLengthUnitsRegex.Match(input);
        // Both parts must parse, so "10'" alone matches neither pattern and fails.
        if (imperialMatch.Success &&
            TryParseDouble(imperialMatch.Groups[1].Value, out double foot) &&
            TryParseDouble(imperialMatch.Groups[2].Value, out double inch))
        {
          length = LengthUnitConverter.FootToMeter(foot) + LengthUnitConverter.InchToMeter(inch);
          return true;
        }
      }
      catch
      {
        // Exceptions from specified unit conversions.
      }

      // On failure the length is 0.
      length = 0.0;
      return false;
    }

    private static bool TryParseDouble(string input, out double value)
    {
      // The invariant culture with NumberStyles.Any accepts a dot as the decimal point and a comma
      // as a thousands separator, so "2,5" reads as 25.
      return double.TryParse(input, NumberStyles.Any, CultureInfo.InvariantCulture, out value);
    }

    public static bool HasTag(this OsmGeo geo, string tagName)
    {
      // Elements without a tag collection have no tags.
      return geo.Tags?.ContainsKey(tagName) == true;
    }

    private static bool HasAffirmativeTag(this OsmGeo geo, string tag)
    {
      string value = geo.GetTagValue(tag);
      // Any other value, such as "house" or "-1", counts as affirmative.
      switch (value)
      {
        case null:
        case "": // Empty bracket was interpreted as no.
        case "no": // No is no
          return false;
        default:
          return true;
      }
    }

    /// <summary>
    /// The nullable cast throws InvalidOperationException when Id is null.
    /// </summary>
    public static long GetId(this OsmGeo geo) => (long)geo.Id;

    public static RelationRole GetRole(this RelationMember relation)
    {
      // Matching ignores case; empty or unknown roles give None.
      return Enum.TryParse(relation.Role, true, out RelationRole role) ? role : RelationRole.None;
    }
  }
}
