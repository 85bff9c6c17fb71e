/*
 * Builds the geometry lookups that turn parsed map data into site-model content. Building
 * footprints come from address nodes grouped by elevation-grid triangle. Street ways are indexed
 * by id, and ways referenced by relations are indexed separately. Street data is assembled from
 * ways whose geometry lies within the site boundary. The elevation grid sizes that triangle
 * lookup, and `DelegateCache` stores each lambda in a static field the first time it is needed so
 * later calls reuse it.
 */
using Eltador.SiteModels.DataTypes;
using Eltador.SiteModels.Elevation;
using GeoAPI.Geometries;
using GlmSharp;
using NetTopologySuite.Geometries;
using OsmSharp;
using Support;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;

#pragma warning disable IDE0009 // Member access should be qualified.
#pragma warning disable CS1591 // no public documentation for public fields, properties, methods, classes, namespaces etc


namespace Eltador.SiteModels.OpenStreetMap
{

	public partial class OpenStreetmapProvider
	{
		/// <summary>
		/// Returns footprint nodes for each building, computed by `builder.GetFootprintNodes` from
		/// that building's triangle indices. The builder is filled first with a point for every
		/// address node and with those nodes grouped by `GetTriangleIndex`. Both tables must exist
		/// before the final projection runs, because the footprint lookup reads them.
		/// </summary>
		private IReadOnlyDictionary<SiteModelBuildingData, Node[]> GetBuildingNodes(ElevationData elevation,
			IReadOnlyDictionary<SiteModelBuildingData, int[]> triangleIndicesByBuilding)
		{
			var builder = new BuildingFootprintBuilder();
			builder.Provider = this;
			builder.Elevation = elevation;
			Node[] addressNodes = osmGeos.OfType<Node>().Where(OsmGeoExtensions.IsAddressNode).ToArray();
			builder.pointsByNode = SequenceHelpers.ToReadOnlyDictionary<Node, Node, Point>(addressNodes,
				DelegateCache.NodeSelector ?? (DelegateCache.NodeSelector = DelegateCache.Instance.PassThroughNode),
				builder.ToPoint, null);
			// Grouping runs in parallel, but `ToDictionary` collects the groups into one
			// dictionary keyed by triangle index, each holding an array of nodes.
			builder.nodesByWayId = addressNodes.AsParallel()
				.GroupBy(builder.GetTriangleIndex)
				.ToDictionary(
					DelegateCache.NodeGroupKey ?? (DelegateCache.NodeGroupKey = DelegateCache.Instance.GetNodeGroupKey),
					DelegateCache.NodeGroupNodes ?? (DelegateCache.NodeGroupNodes = DelegateCache.Instance.ToNodeArray));
			return SequenceHelpers.ToReadOnlyDictionary<KeyValuePair<SiteModelBuildingData, int[]>, SiteModelBuildingData, Node[]>(
				triangleIndicesByBuilding,
				DelegateCache.BuildingDataKey ?? (DelegateCache.BuildingDataKey = DelegateCache.Instance.GetBuildingKey),
				builder.GetFootprintNodes, null);
		}

		/// <summary>
		/// Covers the configured bounding box with 50-unit cells, starting at its bottom-left
		/// corner in relative coordinates.
		/// </summary>
		private ElevationData CreateElevationGrid()
		{
			BoundingBox boundingBox = configuration.BoundingBox;
			dvec2 start = CoordinateConverter.GeographicToRelativePosition(boundingBox.Center, boundingBox.Bottom, boundingBox.Left, 0d).xy;
			// The extent is divided by the cell size and rounded up, then one is added so the far
			// edge gets a cell. For example, an extent of 120 by 80 gives ceil(2.4)=3 and
			// ceil(1.6)=2, so the grid is 4 columns by 3 rows.
			ivec2 cellCount = (ivec2)dvec2.Ceiling((CoordinateConverter.GeographicToRelativePosition(boundingBox.Center, boundingBox.Top, boundingBox.Right, 0d).xy - start) / 50d) + ivec2.Ones;
			return new ElevationData
			{
				CellSize = new dvec2(50d),
				Start = start,
				ColumnCount = cellCount.x,
				RowCount = cellCount.y
			};
		}

		/// <summary>
		/// Street ways are keyed by the id from `GetWayId2`; `ToDictionary` throws if two street
		/// ways share a key. Ways reached through eligible relations go into a concurrent
		/// dictionary because `Parallel.ForEach` writes to it from several threads. Only that
		/// relation index is returned, wrapped as read-only.
		/// </summary>
		private IReadOnlyDictionary<(OsmGeoType, long), Way> GetWaysByOsmId()
		{
			var indexer = new RelationWayIndexer();
			indexer.Provider = this;
			indexer.waysById = Ways.Where(OsmGeoExtensions.IsStreet)
				.ToDictionary(DelegateCache.WayIdKey ?? (DelegateCache.WayIdKey = DelegateCache.Instance.GetWayId2));
			indexer.relationWaysByMember = new ConcurrentDictionary<(OsmGeoType, long), Way>();
			Parallel.ForEach(
				relations.Where(DelegateCache.IsRelationEligible ?? (DelegateCache.IsRelationEligible = DelegateCache.Instance.HasMatchingTypeTag)),
				indexer.IndexRelationWays);
			return new ReadOnlyDictionary<(OsmGeoType, long), Way>(indexer.relationWaysByMember);
		}

		/// <summary>
		/// Returns true only for a geometry that exists, is valid, is non-empty and intersects the
		/// site boundary. Each failed check logs a warning containing the OSM id, which may be
		/// null.
		/// </summary>
		private bool IsGeometryInSite(IGeometry geometry, long? osmId)
		{
			if (geometry == null)
			{
				Log2.Warning(logger, string.Format(StringTable.ReadStringAt(306), osmId));
				return false;
			}
			// The null check must come first, because `IsValid` and `IsEmpty` are read from the
			// geometry itself.
			if (!geometry.IsValid)
			{
				Log2.Warning(logger, string.Format(StringTable.ReadStringAt(389), osmId));
				return false;
			}
			if (geometry.IsEmpty)
			{
				Log2.Warning(logger, string.Format(StringTable.ReadStringAt(482), osmId));
				return false;
			}
			return geometry.Intersects(boundaryGeometry);
		}

		/// <summary>
		/// Collects the triangle indices of the 3×3 block of cells centred on the cell holding
		/// `triangleIndex`, including that cell. Each cell adds the index found for it plus that
		/// index + 3, giving 18 entries, which matches the list capacity. Neighbour cells are
		/// passed on unclamped, so at the grid edge the offsets can fall outside the grid.
		/// </summary>
		private IEnumerable<int> GetTriangleIndices(ElevationData elevation, int triangleIndex)
		{
			ivec2 cell = ElevationInterpolator.GetTriangleIndexCell(elevation, triangleIndex);
			var indices = new List<int>(18);
			for (int x = -1; x < 2; x++)
			{
				for (int y = -1; y < 2; y++)
				{
					int index = ElevationInterpolator.GetTriangleIndexFromCell(elevation, (dvec2)(cell + new ivec2(x, y)));
					indices.Add(index);
					indices.Add(index + 3);
				}
			}
			return indices;
		}

		/// <summary>
		/// Only the silhouette of the first building part is tested, so at least one part must be
		/// present.
		/// </summary>
		private bool IsLandmarkInSite(SiteModelLandmarkData landmark)
		{
			return IsGeometryInSite(landmark.BuildingParts[0].Silhouette, landmark.MetaData.Id);
		}

		private OsmGeo FindNamedStreet(Way way)
		{
			return FindRelatedFeature(way, OsmGeoExtensions.IsStreet, OsmGeoExtensions.HasName);
		}

		/// <summary>
		/// Ways pass through a filter, are paired with their cached geometry, and are kept only if
		/// that geometry is in the site; each survivor becomes a street part. Metadata comes from
		/// the group key. A null key yields id 0, a null name and an empty translation dictionary.
		/// </summary>
		private SiteModelStreetData CreateStreetData(IGrouping<OsmGeo, Way> street)
		{
			var streetData = new SiteModelStreetData();
			streetData.Parts = street
				.Where(DelegateCache.IsWayNamed ?? (DelegateCache.IsWayNamed = DelegateCache.Instance.IsWayAboveGround))
				.Select(CreateWayGeometryPair)
				.Where(IsPairInSite)
				.Select(DelegateCache.SelectStreetPart ?? (DelegateCache.SelectStreetPart = DelegateCache.Instance.CreateStreetPart))
				.ToArray();
			var metaData = new SiteModelStreetMetaData();
			metaData.Id = (street.Key?.Id).GetValueOrDefault();
			metaData.Name = street.Key?.GetName();
			metaData.NameTranslations = street.Key == null
				? new SequenceEqualsDictionary<CultureInfo, string>()
				: new SequenceEqualsDictionary<CultureInfo, string>(street.Key.GetNameTranslationData(culture));
			streetData.MetaData = metaData;
			return streetData;
		}

		/// <summary>
		/// The way is kept next to its geometry so the site check can log the way's id and the part
		/// can be built from both.
		/// </summary>
		private (Way, IGeometry) CreateWayGeometryPair(Way way)
		{
			return (way, GetCachedGeometry(way));
		}

		private bool IsPairInSite((Way, IGeometry) wayAndGeometry)
		{
			return IsGeometryInSite(wayAndGeometry.Item2, wayAndGeometry.Item1.Id);
		}

		private IGeometry GetWayPolygon(Way way)
		{
			return way.GetPolygon(nodeCoordinates);
		}

		private IEnumerable<Way> GetWaysForNodeId(long nodeId)
		{
			return waysByNodeId[nodeId];
		}

		/// <summary>
		/// Treats two ways as equal when their names match, so differently shaped ways with the
		/// same name count as duplicates. Two ways without names, or two null ways, are also equal.
		/// A way without a name hashes to 0.
		/// </summary>
		private class WayEqualityComparer : IEqualityComparer<Way>
		{
			private static readonly WayEqualityComparer defaultInstance = new WayEqualityComparer();

			public static WayEqualityComparer Default => defaultInstance;

			public bool Equals(Way x, Way y)
			{
				return x?.GetName() == y?.GetName();
			}

			public int GetHashCode(Way obj)
			{
				return obj.GetName()?.GetHashCode() ?? 0;
			}
		}

		[Serializable]
		private sealed partial class DelegateCache
		{
			public static Func<Way, long> WayIdSelector;
			public static Func<IReadOnlyCollection<SiteModelPseudo3dData>, IEnumerable<SiteModelPseudo3dData>> PseudoDataToEnumerable;
			public static Func<OsmGeo, (string, string)> ExtractNameTags;
			public static Func<(string, string), string> SelectNameTag;
			public static Func<(string, string), CultureInfo> SelectNameCulture;
			public static Func<CultureInfo, bool> IsCultureValid;
			public static Func<Way, IEnumerable<long>> WayNodeIds;
			public static Func<Node, long> NodeIdSelector;
			public static Func<KeyValuePair<long, Way[]>, long> GroupKeyId;
			public static Func<KeyValuePair<long, Way[]>, HashSet<Way>> GroupWaysSet;
			public static Func<OsmGeo, bool> IsOsmGeoAccepted;
			public static Func<SiteModelPseudo3dData, bool> IsPseudo3dAccepted;
			public static Func<KeyValuePair<long, OsmGeo[]>, IEnumerable<(long, OsmGeo)>> ExpandGeoById;
			public static Func<(long, OsmGeo), bool> IsIdGeoPresent;
			public static Func<(long, OsmGeo), OsmGeo> SelectGeoFromTuple;
			public static Func<IGrouping<OsmGeo, (long, OsmGeo)>, bool> IsGroupValid;
			public static Func<IGrouping<OsmGeo, (long, OsmGeo)>, OsmGeo> SelectGroupGeo;
			public static Func<OsmGeo, long> GeoIdSelector;
			public static Func<(long, OsmGeo), long> TupleIdSelector;
			public static Func<(long, OsmGeo), OsmGeo> TupleGeoSelector;
			public static Func<(long, OsmGeo), long> TupleKeyId;
			public static Func<BuildingPart, double> BuildingPartHeight;
			public static Func<Way, bool> IsWayStreet;
			public static Func<Way, Way> SelectWay;
			public static Func<Way, bool> IsWayNamed;
			public static Func<(Way, IGeometry), StreetPart> SelectStreetPart;
			public static Func<SiteModelStreetData, bool> IsStreetDataValid;
			public static Func<(OsmGeo, IGeometry), OsmGeo> SelectGeoFromPair;
			public static Func<OsmGeo, long> GeoIdKey;
			public static Func<OsmGeo, long> GeoRelationId;
			public static Func<RelationMember, bool> IsRelationMemberValid;
			public static Func<RelationMember, long> RelationMemberId;
			public static Func<RelationMember, bool> IsRelationMemberWay;
			public static Func<OsmGeo, bool> IsGeoRetained;
			public static Func<SiteModelBuildingData, bool> IsBuildingValid;
			public static Func<SiteModelBuildingData, long> BuildingKeyId;
			public static Func<OsmGeo, bool> IsGeoAccepted;
			public static Func<BuildingPart, IGeometry> BuildingPartGeometry;
			public static Func<OsmGeo, bool> IsGeoPreferred;
			public static Func<SiteModelPseudo3dData, long> Pseudo3dIdSelector;
			public static Func<IGrouping<long, SiteModelPseudo3dData>, long> GroupPseudoId;
			public static Func<SiteModelPseudo3dData, bool> BuildingFilter;
			public static Func<SiteModelPseudo3dData, bool> IsPseudo3dActive;
			public static Func<IGrouping<long, SiteModelPseudo3dData>, SiteModelPseudo3dData> SelectPseudo3dGroup;
			public static Func<SiteModelBuildingData, SiteModelBuildingData> SelectBuildingData;
			public static Func<Coordinate, dvec2> ToDvec2;
			public static Func<Node, Node> NodeSelector;
			public static Func<IGrouping<int, Node>, int> NodeGroupKey;
			public static Func<IGrouping<int, Node>, Node[]> NodeGroupNodes;
			public static Func<KeyValuePair<SiteModelBuildingData, int[]>, SiteModelBuildingData> BuildingDataKey;
			public static Func<Way, long> WayIdKey;
			public static Func<Relation, bool> IsRelationEligible;
			public static Func<RelationMember, bool> IsMemberFiltered;
			public static Func<RelationMember, bool> IsMemberEligible;

			public static readonly DelegateCache Instance = new DelegateCache();

			/// <summary>
			/// Reads `Id.Value`, so a way without an id throws instead of returning a default.
			/// </summary>
			internal long GetWayId(Way way)
			{
				return way.Id.Value;
			}

			internal IEnumerable<SiteModelPseudo3dData> AsEnumerable(IReadOnlyCollection<SiteModelPseudo3dData> data)
			{
				return data;
			}

			/// <summary>
			/// Returns the values of two tags, looked up by keys read from the string table, in a
			/// fixed order. Selectors such as `GetFirstItem` rely on that order.
			/// </summary>
			internal (string, string) GetNameTags(OsmGeo osmGeo)
			{
				return (osmGeo.GetTagValue(StringTable.ReadStringAt(3797)), osmGeo.GetTagValue(StringTable.ReadStringAt(3820)));
			}

			internal string GetFirstItem((string, string) tags)
			{
				return tags.Item1;
			}
		}
	}

}
