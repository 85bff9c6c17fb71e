/*
 * Turns site-context 3D data into renderer materials, models and instances, and keeps per-metadata
 * bookkeeping for hiding, showing, highlighting, placeholder swaps and removal. SendSiteContext
 * registers one material per distinct material kind, converts each data set into a
 * SiteContextRendererItem, groups items by metadata in _allItems and creates renderer objects for
 * data not marked hidden. A metadata entry is Unsent (no models), Hidden (models, no instances) or
 * Visible (models and instances); _instanceIDs maps renderer instance ids back to metadata for
 * mouse events and overlap queries. Terrain is either one item per elevation triangle or one
 * merged model.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Media;
using Eltador.Cad.ExportedWorld;
using Eltador.ExtensionMethods;
using Eltador.Renderer;
using Eltador.RendererApi;
using Eltador.RendererApi.DataModel;
using Eltador.SiteContext.DataTypes;
using Eltador.SiteContext.Elevation;
using Eltador.WorldTransfer;
using GlmSharp;
using NetTopologySuite.Geometries;

namespace Eltador.SiteContext;


public class SiteContextVisualizer : ISiteContextVisualizer
{
	/// <summary>
	/// Built from column vectors, so a point (x, y, z) becomes (x, z, -y); for example (1, 2, 3)
	/// maps to (1, 3, -2). GetAlignmentTransformationAsync applies it last to its alignment matrix.
	/// </summary>
	public static readonly mat4 WorldTransformation = new mat4(new mat3(vec3.UnitX, -vec3.UnitZ, vec3.UnitY));

	/// <summary>
	/// Raised from the renderer's geometry interaction callback, only while site-context mode is
	/// enabled and only for instances registered in _instanceIDs.
	/// </summary>
	public event EventHandler<SiteContextMouseInteractionEventArgs>? RendererMouseEvent;

	/// <summary>
	/// Entity group holding every real site model instance.
	/// </summary>
	public const int EntityGroupId = 2;

	/// <summary>
	/// Entity group holding placeholder instances while the site is replaced by placeholders.
	/// </summary>
	public const int PlaceHolderEntityGroupId = 3;

	/// <summary>
	/// Group id passed to GetEntityGroupBoundingBox by the alignment and bounding-box queries.
	/// </summary>
	public const int UngroupedEntitiesId = -1;

	private readonly IEltadorInstance _instance;

	private readonly EltadorViewIdManager _eltadorViewIdManager;

	private readonly IEltadorMaterialCollection _materialCollection;

	private readonly SiteContextModeState _siteContextModeState;

	private readonly ILogger _logger;

	/// <summary>
	/// Renderer material id to the RGBA diffuse colour sent with that material; placeholder
	/// instances read their colour from here by the material id of their first index collector.
	/// </summary>
	private readonly Dictionary<int, vec4> _materialColors = new();

	/// <summary>
	/// Registration handle for the geometry interaction callback; disposed and cleared when the
	/// renderer stops.
	/// </summary>
	private IDisposable? _geometryInteractionContext;

	/// <summary>
	/// One entry per metadata key sent, holding that key's renderer items and state; emptied by
	/// ResetSiteContextState and on renderer stop.
	/// </summary>
	private readonly Dictionary<SiteContextMetaData, MetadataVisualization> _allItems = new();

	/// <summary>
	/// Reverse lookup from a renderer instance id to its metadata, filled as instances are created;
	/// entries survive HideItems and are removed by RemoveHiddenModels, terrain updates and state
	/// resets.
	/// </summary>
	private readonly Dictionary<RendererInstanceId, SiteContextMetaData> _instanceIDs = new();

	// maps site triangle indices to data models
	private readonly ConcurrentDictionary<int, SiteContextRendererItem> _elevationTriangleItems = new();

	/// <summary>
	/// Parameters of each placeholder instance currently in the renderer, kept so
	/// UpdateSiteContextPlaceholderTransformation can re-add them with a new transformation.
	/// </summary>
	private readonly Dictionary<RendererInstanceId, PlaceholderInstanceParams> _placeholderInstanceParams = new();

	/// <summary>
	/// Uses MaterialColorComparer as key comparer, so any material of the same type and colour
	/// finds the ExportId of the one representative registered in SendSiteContext.
	/// </summary>
	private Dictionary<SiteContextMaterial, ExportId> _materials = new();

	/// <summary>
	/// True between a completed ReplaceSiteContextWithPlaceholder and the next swap back; both
	/// public swap methods throw when it is already in the requested state.
	/// </summary>
	private bool _isPlaceholderVisible;

	public mat4 SiteContextTransformation { get; private set; } = mat4.Identity;

	/// <summary>
	/// Renderer id of this send's ground material, or null when there is none; street meshes use it
	/// as their second material id.
	/// </summary>
	private int? _groundMaterialId;

	/// <summary>
	/// Index collectors using this id are left out of the merged terrain model and of placeholder
	/// geometry.
	/// </summary>
	private int? _hiddenGroundMaterialId;

	/// <summary>
	/// Placeholder instance ids come from this local manager, while placeholder model ids come from
	/// the shared view id manager.
	/// </summary>
	private readonly IdManager _placeholderInstanceIdManager = new IdManager();

	public bool IsAnySiteContextElementVisible => VisibleItems.Any();

	private ElevationData? _elevationData;

	private IReadOnlyDictionary<int, dvec3>? _elevationTrianglesSmoothNormals;

	/// <summary>
	/// Re-filters _allItems on every enumeration, so callers see state changes made after the query
	/// was built.
	/// </summary>
	private IEnumerable<MetadataVisualization> VisibleItems => _allItems.Values.Where((MetadataVisualization s) => s.State == ItemState.Visible);

	private IEnumerable<MetadataVisualization> HiddenItems => _allItems.Values.Where((MetadataVisualization s) => s.State == ItemState.Hidden);

	public SiteContextVisualizer(IEltadorInstance instance, EltadorViewIdManager eltadorViewIdManager, IEltadorMaterialCollection materialCollection, SiteContextModeState siteContextModeState, ILogger logger)
	{
		_instance = instance;
		_eltadorViewIdManager = eltadorViewIdManager;
		_materialCollection = materialCollection;
		_siteContextModeState = siteContextModeState;
		_logger = logger;
		_instance.EltadorStarted += OnEltadorStarted;
		_instance.EltadorStopped += OnEltadorStopped;
	}

	/// <summary>
	/// Creates the real and placeholder entity groups and routes geometry interactions on the real
	/// group to OnSiteContextItemMouseOver; when either API is unavailable nothing is set up and no
	/// mouse events are raised.
	/// </summary>
	private void OnEltadorStarted(object? sender, EventArgs e)
	{
		using IEltadorApiScope eltadorApiScope = _instance.BeginApiScope();
		if (eltadorApiScope.TryGetEntityGroupApi(out var entityGroupApi) && eltadorApiScope.TryGetInteractionApi(out var interactionApi))
		{
			entityGroupApi.CreateEntityGroup(EntityGroupId);
			entityGroupApi.CreateEntityGroup(PlaceHolderEntityGroupId);
			interactionApi.SetOnEntityInteractionCallback(SceneEntityType.GEOMETRY, EntityGroupId, uint.MaxValue, OnSiteContextItemMouseOver, out _geometryInteractionContext);
		}
	}

	/// <summary>
	/// Only clears local bookkeeping; no renderer calls are made.
	/// </summary>
	private void OnEltadorStopped(object? sender, EventArgs e)
	{
		_allItems.Clear();
		_instanceIDs.Clear();
		_materials.Clear();
		_placeholderInstanceParams.Clear();
		_geometryInteractionContext?.Dispose();
		_geometryInteractionContext = null;
		_isPlaceholderVisible = false;
	}

	/// <summary>
	/// Ignores events while site-context mode is off or for instances not in _instanceIDs; only
	/// CLICKED events forward the renderer's interaction parameters, all others pass a default
	/// value.
	/// </summary>
	private void OnSiteContextItemMouseOver(SceneEntityType entityType, uint modelId, uint instanceId, EntityInteractionEventKind action, ref EltadorAPI.EntityMouseInteractionParams interactionParams)
	{
		if (!_siteContextModeState.IsEnabled)
		{
			return;
		}
		RendererInstanceId key = new RendererInstanceId(modelId, instanceId, entityType);
		if (_instanceIDs.TryGetValue(key, out var metaData))
		{
			EltadorAPI.EntityMouseInteractionParams entityMouseInteractionParams;
			if (action != EntityInteractionEventKind.CLICKED)
			{
				entityMouseInteractionParams = default(EltadorAPI.EntityMouseInteractionParams);
			}
			else
			{
				entityMouseInteractionParams = interactionParams;
			}
			this.RendererMouseEvent?.Invoke(this, new SiteContextMouseInteractionEventArgs(metaData, key, action, entityMouseInteractionParams));
		}
	}

	/// <summary>
	/// Removes the current site context and sends the new one inside a single world update under
	/// the world lock.
	/// </summary>
	public void SendSiteContextWithWorldUpdate(SiteContextTransferArgs transferArgs)
	{
		using IEltadorApiScope eltadorApiScope = _instance.BeginApiScope();
		if (eltadorApiScope.TryGetWorldApi(out IEltadorWorldApi worldApi) && eltadorApiScope.TryGetEntityGroupApi(out IEltadorEntityGroupApi entityGroupApi))
		{
			lock (RendererLocks.WorldUpdateLock)
			{
				worldApi.BeginUpdateWorld();
				RemoveExistingSiteContext(worldApi, entityGroupApi);
				SendSiteContext(transferArgs, worldApi, entityGroupApi);
				worldApi.UpdateWorld();
				worldApi.EndUpdateWorld();
			}
		}
	}

	/// <summary>
	/// Unlike SendSiteContextWithWorldUpdate, this neither removes existing site-context content
	/// first nor wraps the renderer calls in BeginUpdateWorld, UpdateWorld and EndUpdateWorld.
	/// </summary>
	public void SendSiteContext(SiteContextTransferArgs transferArgs)
	{
		lock (RendererLocks.WorldUpdateLock)
		{
			using IEltadorApiScope eltadorApiScope = _instance.BeginApiScope();
			if (eltadorApiScope.TryGetWorldApi(out IEltadorWorldApi worldApi) && eltadorApiScope.TryGetEntityGroupApi(out IEltadorEntityGroupApi entityGroupApi))
			{
				SendSiteContext(transferArgs, worldApi, entityGroupApi);
			}
		}
	}

	private void SendSiteContext(SiteContextTransferArgs transferArgs, IEltadorWorldApi worldApi, IEltadorEntityGroupApi entityGroupApi)
	{
		// Collects the distinct non-roof materials by type and colour and gives each
		// representative a new ExportId. Roofs are left out because ColorOf rejects them;
		// CreateModelData draws roof meshes with their part's wall material instead.
		_materials = (from d in transferArgs.Data.AsParallel().SelectMany((SiteContext3dData d) => from m in d.Meshes.Select((SiteContextMesh m) => m.Material)
				where m is not SiteContextRoofMaterial
				select m)
			.Distinct(MaterialColorComparer.Instance)
			select d).ToDictionary((SiteContextMaterial m) => m, (SiteContextMaterial m) => new ExportId(m), MaterialColorComparer.Instance);
		// Reset so street meshes of this send only pair with a ground material from this batch;
		// materials are registered before any item is converted because CreateModelData reads
		// _materials and _groundMaterialId.
		_groundMaterialId = null;
		foreach (KeyValuePair<SiteContextMaterial, ExportId> material in _materials)
		{
			Color color = MaterialColorComparer.ColorOf(material.Key);
			MaterialParameter matParams = MaterialParameter.Default;
			// ScR, ScG, ScB and ScA are the colour's float channels in scRGB, not 0-255 byte
			// values.
			matParams.diffuseColorR = color.ScR;
			matParams.diffuseColorG = color.ScG;
			matParams.diffuseColorB = color.ScB;
			matParams.opacity = color.ScA;
			matParams.roughness = 1f;
			// The renderer id returned here keys both the material sent below and _materialColors.
			int id = _materialCollection.GetId(material.Value);
			_materialColors[id] = new vec4(matParams.diffuseColorR, matParams.diffuseColorG, matParams.diffuseColorB, matParams.opacity);
			TextureParams textureParams = TextureParams.Default;
			worldApi.AddMaterial(id, ref matParams, ref textureParams);
			if (material.Key is SiteContextGroundMaterial)
			{
				_groundMaterialId = id;
			}
			if (material.Key is SiteContextHiddenGroundMaterial)
			{
				_hiddenGroundMaterialId = id;
			}
		}
		SiteContextTransformation = transferArgs.Transformation;
		// Must be assigned before the normals are generated and before ToRendererItem runs, since
		// GenerateElevationNormals and CreateModelData both read it.
		_elevationData = transferArgs.ElevationData;
		_elevationTrianglesSmoothNormals = (transferArgs.Data.OfType<SiteContextTerrainSegment>().Any() ? GenerateElevationNormals() : null);
		// Each metadata key becomes one MetadataVisualization; its data sets are converted in
		// parallel, and ToRendererItem writes to _elevationTriangleItems from several threads,
		// which is why that map is concurrent.
		IEnumerable<IGrouping<SiteContextMetaData, SiteContext3dData>> dataByMetaData = from d in transferArgs.Data
			group d by d.MetaData;
		foreach (IGrouping<SiteContextMetaData, SiteContext3dData> group in dataByMetaData)
		{
			_allItems[group.Key] = new MetadataVisualization
			{
				Data = group.Key,
				Items = (from d in @group.AsParallel()
					select ToRendererItem(d)).ToArray()
			};
			// Hidden data stays Unsent, the enum's default, so ShowItems later creates its models
			// and instances on demand.
			if (!transferArgs.HiddenData.Contains(group.Key))
			{
				CreateModelAndInstance(group.Key, worldApi, entityGroupApi);
			}
		}
	}

	/// <summary>
	/// Folds the ModelData of every mesh into one ModelData for the data set. A terrain segment's
	/// item is also stored under its elevation triangle index, replacing any earlier item at that
	/// index, which UpdateTerrain relies on.
	/// </summary>
	private SiteContextRendererItem ToRendererItem(SiteContext3dData data)
	{
		SiteContextRendererItem siteContextRendererItem = new SiteContextRendererItem(data.Meshes.Aggregate(new ModelData(), delegate(ModelData model, SiteContextMesh mesh)
		{
			model.Add(CreateModelData(mesh, data));
			model.FamilyClass = RendererApi.FamilyClass.SITE;
			return model;
		}));
		if (data is SiteContextTerrainSegment siteContextTerrainSegment)
		{
			_elevationTriangleItems[siteContextTerrainSegment.ElevationTriangleIndex] = siteContextRendererItem;
		}
		return siteContextRendererItem;
	}

	/// <summary>
	/// Builds de-indexed geometry for one mesh with one index collector, adding interpolated
	/// terrain normals when the mesh lies on non-empty elevation data.
	/// </summary>
	private ModelData CreateModelData(SiteContextMesh mesh, SiteContext3dData data)
	{
		ModelData modelData = new ModelData
		{
			FamilyClass = RendererApi.FamilyClass.SITE
		};
		SiteContextMaterial material = mesh.Material;
		// Roof meshes take the wall material of the same model part; Single throws when that part
		// has no wall mesh, while several wall meshes collapse to one because they compare equal.
		if (material is SiteContextRoofMaterial)
		{
			material = data.Meshes.Where((SiteContextMesh f) => f.ModelPart == mesh.ModelPart).Select((SiteContextMesh m) => m.Material).OfType<SiteContextWallMaterial>()
				.Distinct(MaterialColorComparer.Instance)
				.Single();
		}
		// The lookup goes through MaterialColorComparer, so the mesh's own material instance need
		// not be the one stored as key.
		int id = _materialCollection.GetId(_materials[material]);
		int secondMaterialId;
		// Streets get the ground material as second id (-1 without ground in this send), ground
		// uses its own id twice, and every other material gets -1.
		switch (material)
		{
		default:
			secondMaterialId = -1;
			break;
		case SiteContextStreetMaterial:
		{
			int? groundMaterialId = _groundMaterialId;
			secondMaterialId = ((!groundMaterialId.HasValue) ? (-1) : groundMaterialId.GetValueOrDefault());
			break;
		}
		case SiteContextGroundMaterial:
			secondMaterialId = id;
			break;
		}
		IndexCollector indexCollector = new IndexCollector(id, secondMaterialId);
		// Every triangle corner becomes its own vertex, so the indices are simply 0 to n-1; for
		// example TriangleIndices [0,1,2, 2,1,3] over four points gives six vertices and indices 0
		// to 5.
		vec3[] vertices = mesh.TriangleIndices.Select((int i) => (vec3)mesh.Points[i]).ToArray();
		modelData.Vertices.AddRange(vertices);
		indexCollector.Indices.AddRange(Enumerable.Range(0, vertices.Length));
		int? elevationTriangleStart = null;
		// A null or empty elevation leaves elevationTriangleStart null, so no normals are added.
		if (_elevationData?.IsEmpty == false)
		{
			if (data.MetaData is SiteContextStreetMetaData)
			{
				// Streets use the elevation triangle under the xy centroid of their points; points
				// with xy (0,0), (2,0) and (1,3) give the centroid (1,1).
				elevationTriangleStart = ElevationInterpolator.GetTriangleIndexFromPoint(_elevationData, (mesh.Points.Aggregate((dvec3 a, dvec3 b) => a + b) / mesh.Points.Length).xy);
			}
			else if (data is SiteContextTerrainSegment siteContextTerrainSegment)
			{
				elevationTriangleStart = siteContextTerrainSegment.ElevationTriangleIndex;
			}
		}
		if (elevationTriangleStart.HasValue)
		{
			// elevationTriangleStart is the offset of the triangle's first corner in
			// TriangleIndices; the three corners are paired with their smooth normals.
			var elevationCorners = (from i in Enumerable.Range(elevationTriangleStart.Value, 3)
				select _elevationData.TriangleIndices[i] into i
				select (ToCoordinate(_elevationData.Points[i]), _elevationTrianglesSmoothNormals[i])).ToArray();
			List<vec3> normals = new List<vec3>(mesh.Points.Length);
			// NetTopologySuite's Triangle.Area is the unsigned planar area in x and y, so heights
			// do not affect the weights below.
			double elevationTriangleArea = Triangle.Area(elevationCorners[0].Item1, elevationCorners[1].Item1, elevationCorners[2].Item1);
			IEnumerable<Coordinate> meshCoordinates = from p in mesh.Points
				select ToCoordinate(p);
			foreach (Coordinate point in meshCoordinates)
			{
				// Barycentric weights: each corner's weight is the area of the sub-triangle
				// opposite it divided by the whole area. A point on corner 0 gets weights (1,0,0)
				// and that corner's normal; the centroid gets one third each, and the weighted
				// normals are summed and normalised.
				IEnumerable<dvec3> normalsWithWeightings = new double[3]
					{
						Triangle.Area(point, elevationCorners[1].Item1, elevationCorners[2].Item1),
						Triangle.Area(point, elevationCorners[2].Item1, elevationCorners[0].Item1),
						Triangle.Area(point, elevationCorners[0].Item1, elevationCorners[1].Item1)
					}.Zip(elevationCorners, delegate(double area, (Coordinate p, dvec3 normal) en)
					{
						return en.Item2 * (area / elevationTriangleArea);
					});
				normals.Add((vec3)NormalisedAverage(normalsWithWeightings));
			}
			// Hidden ground faces get inverted normals.
			if (material is SiteContextHiddenGroundMaterial)
			{
				normals = normals.Select((vec3 v) => -v).ToList();
			}
			// The normals were computed per mesh point, so they are expanded through
			// TriangleIndices to line up one to one with the de-indexed vertices.
			modelData.Normals.AddRange(mesh.TriangleIndices.Select((int i) => normals[i]));
		}
		// Equals the vertex count, since each vertex has exactly one index.
		modelData.NumIndices = indexCollector.Indices.Count;
		modelData.IndexCollectors.Add(indexCollector);
		return modelData;
	}

	/// <summary>
	/// Gives each elevation point the normalised sum of the unit normals of every triangle that
	/// uses it, so each adjacent face counts equally whatever its size. For example, faces with
	/// normals (0,0,1) and (0,1,0) give a shared point about (0, 0.707, 0.707).
	/// </summary>
	private Dictionary<int, dvec3> GenerateElevationNormals()
	{
		Dictionary<int, dvec3[]> vertexFaceNormals = new Dictionary<int, dvec3[]>();
		for (int i = 0; i < _elevationData.TriangleIndices.Length; i += 3)
		{
			int[] cornerIndices = Enumerable.Range(i, 3).Select((int j) => _elevationData.TriangleIndices[j]).ToArray();
			dvec3[] corners = (from v in cornerIndices
				select _elevationData.Points[v]).ToArray();
			// Cross product of the edges from corner 1, normalised; the corner order of each
			// triangle decides which side it faces.
			dvec3 faceNormal = dvec3.Cross(corners[2] - corners[1], corners[0] - corners[1]);
			faceNormal = faceNormal.Normalized;
			dvec3[] normalArray = new dvec3[1] { faceNormal };
			foreach (int cornerIndex in cornerIndices)
			{
				// The first face at a point stores its normal array; later faces append to it.
				vertexFaceNormals.AddOrUpdate(cornerIndex, (int _) => normalArray, (int _, dvec3[] c) => c.Concat(normalArray).ToArray());
			}
		}
		return vertexFaceNormals.ToDictionary((KeyValuePair<int, dvec3[]> kvp) => kvp.Key, (KeyValuePair<int, dvec3[]> kvp) => NormalisedAverage(kvp.Value));
	}

	private static Coordinate ToCoordinate(dvec3 vec)
	{
		return new CoordinateZ(vec.x, vec.y, vec.z);
	}

	/// <summary>
	/// Sums and normalises, which points the same way as the mean; Aggregate without a seed throws
	/// on an empty sequence.
	/// </summary>
	private static dvec3 NormalisedAverage(IEnumerable<dvec3> normals)
	{
		return normals.Aggregate((dvec3 a, dvec3 b) => a + b).Normalized;
	}

	private void CreateModelAndInstance(SiteContextMetaData metaData, IEltadorWorldApi worldApi, IEltadorEntityGroupApi entityGroupApi)
	{
		// Terrain is merged into one model when site-context mode is off and split per triangle
		// when it is on.
		CreateModelAndInstance(metaData, worldApi, entityGroupApi, !_siteContextModeState.IsEnabled);
	}

	/// <summary>
	/// Builds renderer models and instances for every item of one metadata key and marks it
	/// Visible. For terrain, mergeModel replaces the items with a single merged item; otherwise the
	/// per-triangle items are restored from _elevationTriangleItems, which still holds every
	/// segment while merged.
	/// </summary>
	private void CreateModelAndInstance(SiteContextMetaData metaData, IEltadorWorldApi worldApi, IEltadorEntityGroupApi entityGroupApi, bool mergeModel)
	{
		MetadataVisualization metadataVisualization = _allItems[metaData];
		if (metaData is SiteContextElevationMetaData)
		{
			if (mergeModel)
			{
				ModelData modelData = metadataVisualization.Items.Select((SiteContextRendererItem i) => i.ModelData).Aggregate(new ModelData(), delegate(ModelData existing, ModelData current)
				{
					existing.Add(current);
					return existing;
				});
				modelData.FamilyClass = RendererApi.FamilyClass.SITE;
				// All non-hidden-ground collectors are folded into the first one, so the merged
				// terrain draws with that collector's material id; Aggregate throws when no such
				// collector exists.
				IndexCollector indexCollector = modelData.IndexCollectors.Where((IndexCollector c) => c.MaterialId != _hiddenGroundMaterialId).Aggregate(delegate(IndexCollector existing, IndexCollector current)
				{
					existing.Indices.AddRange(current.Indices);
					return existing;
				});
				modelData.IndexCollectors.Clear();
				modelData.IndexCollectors.Add(indexCollector);
				metadataVisualization.Items = new SiteContextRendererItem[1]
				{
					new SiteContextRendererItem(modelData)
				};
			}
			else
			{
				metadataVisualization.Items = _elevationTriangleItems.Values.ToArray();
			}
		}
		SiteContextRendererItem[] items = metadataVisualization.Items.ToArray();
		foreach (SiteContextRendererItem siteContextRendererItem in items)
		{
			CreateModelInRenderer(siteContextRendererItem, worldApi);
			CreateInstanceInRenderer(metaData, siteContextRendererItem, worldApi, entityGroupApi);
		}
		metadataVisualization.State = ItemState.Visible;
	}

	private void CreateModelInRenderer(SiteContextRendererItem sentModel, IEltadorWorldApi worldApi)
	{
		// Every call takes a fresh model id, so recreating an item's model gives it a new id.
		int id = _eltadorViewIdManager.ModelIds.GetId();
		worldApi.CreateModelFromGeometry(id, sentModel.ModelData);
		sentModel.Model.ModelId = id;
	}

	private void CreateInstanceInRenderer(SiteContextMetaData metaData, SiteContextRendererItem sentModel, IEltadorWorldApi worldApi, IEltadorEntityGroupApi entityGroupApi)
	{
		// Instances use the current SiteContextTransformation; the item's instance id is 1 from
		// its constructor, so the model id alone makes the key distinct.
		ModelInstanceParams modelInstanceParams = ModelInstanceParams.FromMatrix(SiteContextTransformation);
		worldApi.AddModelInstance(sentModel.Model.ModelId, sentModel.InstanceId, ref modelInstanceParams);
		entityGroupApi.AddModelInstanceToEntityGroup(EntityGroupId, (uint)sentModel.Model.ModelId, (uint)sentModel.InstanceId);
		sentModel.Model.UsageCount++;
		// Registering the id here is what lets mouse events and overlap queries resolve the
		// instance back to its metadata.
		_instanceIDs[(RendererInstanceId)sentModel] = metaData;
	}

	/// <summary>
	/// Queries intersections for the real site group and maps both model and placeholder instance
	/// ids back to metadata through _instanceIDs; ids without an entry are skipped, and a key
	/// appears once per intersecting instance. Throws EltadorRendererException when the query fails
	/// and returns an empty list without the API.
	/// </summary>
	public async Task<IEnumerable<SiteContextMetaData>> GetOverlappingItemsAsync()
	{
		List<SiteContextMetaData> items = new List<SiteContextMetaData>();
		IEltadorApiScope apiScope = _instance.BeginApiScope();
		try
		{
			if (apiScope.TryGetIntersectionQueryApi(out IEltadorIntersectionQueryApi intersectionQueryApi))
			{
				IntersectionQueryResult intersectionQueryResult = await intersectionQueryApi.QueryIntersectionsOfGroup(EntityGroupId);
				if (intersectionQueryResult.Result != EltadorResult.SUCCESS)
				{
					throw new EltadorRendererException(intersectionQueryResult.Result, "Could not query site context intersections");
				}
				foreach (ModelEntityId modelInstanceId in intersectionQueryResult.IntersectingModelInstanceIds)
				{
					if (_instanceIDs.TryGetValue(new RendererInstanceId(modelInstanceId.ModelId, modelInstanceId.InstanceId, SceneEntityType.GEOMETRY), out var metaData))
					{
						items.Add(metaData);
					}
				}
				foreach (ModelEntityId placeholderInstanceId in intersectionQueryResult.IntersectingPlaceholderInstanceIds)
				{
					if (_instanceIDs.TryGetValue(new RendererInstanceId(placeholderInstanceId.ModelId, placeholderInstanceId.InstanceId, SceneEntityType.PLACEHOLDER), out var metaData))
					{
						items.Add(metaData);
					}
				}
			}
			return items;
		}
		finally
		{
			((IDisposable)apiScope)?.Dispose();
		}
	}

	/// <summary>
	/// Applies one visual effect to every renderer item of the given keys in a single call; unknown
	/// keys are logged and skipped. Hidden items keep their entries, so their ids are still
	/// included.
	/// </summary>
	public void SetItemHighlights(IEnumerable<SiteContextMetaData> items, IVisualEffect effect)
	{
		using IEltadorApiScope eltadorApiScope = _instance.BeginApiScope();
		if (!eltadorApiScope.TryGetInteractionApi(out var interactionApi))
		{
			return;
		}
		List<RendererInstanceId> instanceIds = new List<RendererInstanceId>();
		foreach (SiteContextMetaData item in items)
		{
			if (!_allItems.TryGetValue(item, out var visualization))
			{
				_logger.LogDebug($"Item {item.Id} not found. An item's highlight should be configured before it is hidden.");
			}
			else
			{
				instanceIds.AddRange(visualization.Items.Select((SiteContextRendererItem instance) => (RendererInstanceId)instance));
			}
		}
		interactionApi.SetVisualEffects(instanceIds, effect);
	}

	/// <summary>
	/// Removes the instances and group membership of Visible items only, keeping their models so
	/// ShowItems can re-add instances; other states and unknown keys are ignored. The finally block
	/// closes the world update even when a removal throws.
	/// </summary>
	public void HideItems(IEnumerable<SiteContextMetaData> items)
	{
		using IEltadorApiScope eltadorApiScope = _instance.BeginApiScope();
		if (!eltadorApiScope.TryGetWorldApi(out var worldApi) || !eltadorApiScope.TryGetEntityGroupApi(out var entityGroupApi))
		{
			return;
		}
		lock (RendererLocks.WorldUpdateLock)
		{
			worldApi.BeginUpdateWorld();
			try
			{
				foreach (SiteContextMetaData item in items)
				{
					if (_allItems.TryGetValue(item, out var visualization) && visualization.State == ItemState.Visible)
					{
						SiteContextRendererItem[] rendererItems = visualization.Items.ToArray();
						foreach (SiteContextRendererItem sentModelInstance in rendererItems)
						{
							worldApi.RemoveModelInstance(sentModelInstance.Model.ModelId, sentModelInstance.InstanceId);
							entityGroupApi.RemoveModelInstanceFromEntityGroup(EntityGroupId, (uint)sentModelInstance.Model.ModelId, (uint)sentModelInstance.InstanceId);
						}
						visualization.State = ItemState.Hidden;
					}
				}
			}
			finally
			{
				worldApi.UpdateWorld();
				worldApi.EndUpdateWorld();
			}
		}
	}

	/// <summary>
	/// Unsent items get new models and instances, Hidden items get their instances re-added to the
	/// existing models with the current transformation, and Visible items are left as they are;
	/// unknown keys are skipped.
	/// </summary>
	public void ShowItems(IEnumerable<SiteContextMetaData> items)
	{
		using IEltadorApiScope eltadorApiScope = _instance.BeginApiScope();
		if (!eltadorApiScope.TryGetWorldApi(out var worldApi) || !eltadorApiScope.TryGetEntityGroupApi(out var entityGroupApi))
		{
			return;
		}
		lock (RendererLocks.WorldUpdateLock)
		{
			worldApi.BeginUpdateWorld();
			try
			{
				foreach (SiteContextMetaData item in items)
				{
					if (!_allItems.TryGetValue(item, out var visualization))
					{
						continue;
					}
					switch (visualization.State)
					{
					case ItemState.Unsent:
						CreateModelAndInstance(item, worldApi, entityGroupApi);
						break;
					case ItemState.Hidden:
					{
						SiteContextRendererItem[] rendererItems = visualization.Items.ToArray();
						foreach (SiteContextRendererItem sentModelInstance in rendererItems)
						{
							ModelInstanceParams modelInstanceParams = ModelInstanceParams.FromMatrix(SiteContextTransformation);
							worldApi.AddModelInstance(sentModelInstance.Model.ModelId, sentModelInstance.InstanceId, ref modelInstanceParams);
							entityGroupApi.AddModelInstanceToEntityGroup(EntityGroupId, (uint)sentModelInstance.Model.ModelId, (uint)sentModelInstance.InstanceId);
						}
						break;
					}
					}
					visualization.State = ItemState.Visible;
				}
			}
			finally
			{
				worldApi.UpdateWorld();
				worldApi.EndUpdateWorld();
			}
		}
	}

	/// <summary>
	/// Turns every Hidden item into Unsent by removing its renderer models and _instanceIDs
	/// entries; returns early without opening an API scope when nothing is hidden.
	/// </summary>
	private void RemoveHiddenModels()
	{
		MetadataVisualization[] hiddenItems = HiddenItems.ToArray();
		if (!hiddenItems.Any())
		{
			return;
		}
		using IEltadorApiScope eltadorApiScope = _instance.BeginApiScope();
		if (!eltadorApiScope.TryGetWorldApi(out IEltadorWorldApi worldApi))
		{
			return;
		}
		lock (RendererLocks.WorldUpdateLock)
		{
			foreach (MetadataVisualization metadataVisualization in hiddenItems)
			{
				SiteContextRendererItem[] items = metadataVisualization.Items.ToArray();
				foreach (SiteContextRendererItem sentModel in items)
				{
					worldApi.RemoveModel(sentModel.Model.ModelId);
					sentModel.Model.UsageCount--;
					_instanceIDs.Remove((RendererInstanceId)sentModel);
				}
				metadataVisualization.State = ItemState.Unsent;
			}
		}
	}

	/// <summary>
	/// Same removal as RemoveSiteContext, but under the world lock inside a world update, then
	/// calls WaitForNumFramesRendered(1) before returning.
	/// </summary>
	public void RemoveSiteContextWithWorldUpdate()
	{
		using IEltadorApiScope eltadorApiScope = _instance.BeginApiScope();
		if (eltadorApiScope.TryGetWorldApi(out IEltadorWorldApi worldApi) && eltadorApiScope.TryGetEntityGroupApi(out IEltadorEntityGroupApi entityGroupApi))
		{
			lock (RendererLocks.WorldUpdateLock)
			{
				worldApi.BeginUpdateWorld();
				RemoveExistingSiteContext(worldApi, entityGroupApi);
				worldApi.UpdateWorld();
				worldApi.EndUpdateWorld();
				worldApi.WaitForNumFramesRendered(1uL);
			}
		}
	}

	/// <summary>
	/// Runs without taking the world lock or opening a world update.
	/// </summary>
	public void RemoveSiteContext()
	{
		using IEltadorApiScope eltadorApiScope = _instance.BeginApiScope();
		if (eltadorApiScope.TryGetWorldApi(out IEltadorWorldApi worldApi) && eltadorApiScope.TryGetEntityGroupApi(out IEltadorEntityGroupApi entityGroupApi))
		{
			RemoveExistingSiteContext(worldApi, entityGroupApi);
		}
	}

	/// <summary>
	/// Removes the instances and models of every Hidden or Visible item, releases each material's
	/// export id and removes the matching renderer material, then resets groups and bookkeeping.
	/// </summary>
	private void RemoveExistingSiteContext(IEltadorWorldApi worldApi, IEltadorEntityGroupApi entityGroupApi)
	{
		RemoveInstances((from s in _allItems.Values
			where s.State != ItemState.Unsent
			select s into s
			from x in s.Items
			select x).ToArray(), worldApi, entityGroupApi);
		foreach (ExportId exportId in _materials.Values)
		{
			// RemoveId hands back the renderer id assigned to this export id, which is what
			// RemoveMaterial needs.
			_materialCollection.RemoveId(exportId, out var eltadorId);
			worldApi.RemoveMaterial(eltadorId);
		}
		ResetSiteContextState();
	}

	/// <summary>
	/// Per item the order is group membership, then instance, then model, and the model's usage
	/// count is lowered by one.
	/// </summary>
	private static void RemoveInstances(IEnumerable<SiteContextRendererItem> sentInstances, IEltadorWorldApi worldApi, IEltadorEntityGroupApi entityGroupApi)
	{
		foreach (SiteContextRendererItem sentInstance in sentInstances)
		{
			entityGroupApi.RemoveModelInstanceFromEntityGroup(EntityGroupId, (uint)sentInstance.Model.ModelId, (uint)sentInstance.InstanceId);
			worldApi.RemoveModelInstance(sentInstance.Model.ModelId, sentInstance.InstanceId);
			sentInstance.Model.UsageCount--;
			worldApi.RemoveModel(sentInstance.Model.ModelId);
		}
	}

	/// <summary>
	/// Empties both entity groups by removing and recreating them and clears the local maps, but
	/// removes no models or materials from the renderer; RemoveExistingSiteContext does that first.
	/// </summary>
	public void ResetSiteContextState()
	{
		using IEltadorApiScope eltadorApiScope = _instance.BeginApiScope();
		if (eltadorApiScope.TryGetEntityGroupApi(out var entityGroupApi))
		{
			ResetEntityGroup(entityGroupApi, EntityGroupId);
			ResetEntityGroup(entityGroupApi, PlaceHolderEntityGroupId);
		}
		_materials.Clear();
		_allItems.Clear();
		_instanceIDs.Clear();
		_elevationTriangleItems.Clear();
		_placeholderInstanceParams.Clear();
		_isPlaceholderVisible = false;
	}

	/// <summary>
	/// Throws when placeholders are already shown. On cancellation the site instances are restored
	/// through InternalReplacePlaceholderWithSiteMode and the exception is rethrown; the flag is
	/// set only after the update completes.
	/// </summary>
	public void ReplaceSiteContextWithPlaceholder(CancellationToken cancellationToken = default(CancellationToken))
	{
		try
		{
			if (_isPlaceholderVisible)
			{
				throw new InvalidOperationException("Site Models have already been replaced by Placeholders");
			}
			using IEltadorApiScope eltadorApiScope = _instance.BeginApiScope();
			if (eltadorApiScope.TryGetWorldApi(out IEltadorWorldApi worldApi))
			{
				lock (RendererLocks.WorldUpdateLock)
				{
					worldApi.BeginUpdateWorld();
					try
					{
						InternalReplaceSiteContextWithPlaceholder(cancellationToken);
						// Checked again after the swap so a late cancellation skips UpdateWorld
						// and goes to the restore path.
						cancellationToken.ThrowIfCancellationRequested();
						worldApi.UpdateWorld();
					}
					finally
					{
						worldApi.EndUpdateWorld();
					}
					worldApi.WaitForNumFramesRendered(1uL);
					_isPlaceholderVisible = true;
				}
			}
		}
		catch (OperationCanceledException)
		{
			InternalReplacePlaceholderWithSiteMode();
			throw;
		}
	}

	/// <summary>
	/// Buildings and landmarks get one placeholder each, keyed by their own metadata object, while
	/// all other metadata is grouped by runtime type, so street metadata of one type shares one
	/// placeholder. Each group's Visible items are merged into one placeholder model with one
	/// instance, and their real instances are removed afterwards.
	/// </summary>
	private void InternalReplaceSiteContextWithPlaceholder(CancellationToken cancelationToken)
	{
		using IEltadorApiScope eltadorApiScope = _instance.BeginApiScope();
		if (!eltadorApiScope.TryGetWorldApi(out var worldApi) || !eltadorApiScope.TryGetEntityGroupApi(out var entityGroupApi) || !eltadorApiScope.TryGetPlaceholderApi(out var placeholderApi))
		{
			return;
		}
		List<ModelEntityId> replacedInstanceIds = new List<ModelEntityId>();
		foreach (IGrouping<object, KeyValuePair<SiteContextMetaData, MetadataVisualization>> group in _allItems.GroupBy(delegate(KeyValuePair<SiteContextMetaData, MetadataVisualization> kvp)
		{
			SiteContextMetaData key = kvp.Key;
			return (!(key is SiteContextBuildingMetaData) && !(key is SiteContextLandmarkMetaData)) ? kvp.Key.GetType() : ((object)kvp.Key);
		}))
		{
			cancelationToken.ThrowIfCancellationRequested();
			IEnumerable<SiteContextRendererItem> visibleRendererItems = (from kvp in @group
				where kvp.Value.State == ItemState.Visible
				select kvp).SelectMany((KeyValuePair<SiteContextMetaData, MetadataVisualization> kvp) => kvp.Value.Items);
			if (!visibleRendererItems.Any())
			{
				continue;
			}
			uint modelId = (uint)_eltadorViewIdManager.PlaceholderIds.GetId();
			ModelData modelData = visibleRendererItems.Aggregate(new ModelData(), delegate(ModelData existing, SiteContextRendererItem next)
			{
				existing.Add(next.ModelData);
				return existing;
			});
			PlaceholderData placeholderData = new PlaceholderData();
			placeholderData.Vertices.AddRange(modelData.Vertices);
			placeholderData.Normals.AddRange(modelData.Normals);
			// Hidden-ground collectors are left out of the placeholder geometry.
			placeholderData.IndexCollectors.AddRange(modelData.IndexCollectors.Where((IndexCollector c) => c.MaterialId != _hiddenGroundMaterialId));
			placeholderData.NumIndices = modelData.NumIndices;
			placeholderApi.CreatePlaceholderModel(modelId, placeholderData);
			uint placeholderInstanceId = (uint)_placeholderInstanceIdManager.GetId();
			PlaceholderInstanceParams placeholderInstanceParams = PlaceholderInstanceParams.CreateDefault();
			placeholderInstanceParams.Transformation = SiteContextTransformation.ToPlaceholderTransformation();
			// The whole placeholder takes the colour of the merged model's first index collector,
			// that is of the group's first visible item.
			vec4 diffuseColor = _materialColors[modelData.IndexCollectors[0].MaterialId];
			placeholderInstanceParams.DiffuseR = diffuseColor.r;
			placeholderInstanceParams.DiffuseB = diffuseColor.b;
			placeholderInstanceParams.DiffuseG = diffuseColor.g;
			// Building and landmark placeholders get alpha 0.65, everything else is opaque.
			placeholderInstanceParams.DiffuseA = (@group.Key is SiteContextBuildingMetaData || @group.Key is SiteContextLandmarkMetaData) ? 0.65f : 1f;
			// Ambient is the diffuse colour doubled and clamped to 0..1; a channel of 0.3 becomes
			// 0.6 and 0.7 becomes 1.
			vec4 ambientColor = vec4.Clamp(diffuseColor * 2f, vec4.Zero, vec4.Ones);
			placeholderInstanceParams.AmbientR = ambientColor.r;
			placeholderInstanceParams.AmbientB = ambientColor.b;
			placeholderInstanceParams.AmbientG = ambientColor.r;
			placeholderInstanceParams.AmbientA = 1f;
			// Stored so the placeholder can later be moved by
			// UpdateSiteContextPlaceholderTransformation; Add throws on a duplicate key.
			_placeholderInstanceParams.Add(new RendererInstanceId(modelId, placeholderInstanceId, SceneEntityType.PLACEHOLDER), placeholderInstanceParams);
			replacedInstanceIds.AddRange(visibleRendererItems.Select((SiteContextRendererItem i) => new ModelEntityId((uint)i.Model.ModelId, (uint)i.InstanceId)));
		}
		// Lazily enumerates all stored placeholder params, so both calls below see the same set.
		IEnumerable<(ModelEntityId, PlaceholderInstanceParams)> instParams = _placeholderInstanceParams.Select((KeyValuePair<RendererInstanceId, PlaceholderInstanceParams> p) => (new ModelEntityId(p.Key.ModelId, p.Key.InstanceId), p.Value));
		placeholderApi.AddPlaceholderInstances(instParams, out EltadorResult[] _);
		entityGroupApi.AddPlaceholderInstancesToEntityGroup(PlaceHolderEntityGroupId, instParams.Select(((ModelEntityId, PlaceholderInstanceParams) p) => p.Item1), out EltadorResult[] _);
		// The real instances leave the group and the world, but their models stay, so switching
		// back only needs to add instances.
		entityGroupApi.RemoveModelInstancesFromEntityGroup(EntityGroupId, replacedInstanceIds, out EltadorResult[] _);
		worldApi.RemoveModelInstances(replacedInstanceIds, out EltadorResult[] _);
	}

	/// <summary>
	/// An optional new transformation is stored first because the restored instances are built from
	/// SiteContextTransformation.
	/// </summary>
	public void ReplacePlaceholderWithSiteContext(mat4? updatedTransformation = null)
	{
		if (!_isPlaceholderVisible)
		{
			throw new InvalidOperationException("Placeholders have already been replaced by Site Models");
		}
		if (updatedTransformation.HasValue)
		{
			SiteContextTransformation = updatedTransformation.Value;
		}
		InternalReplacePlaceholderWithSiteMode();
	}

	/// <summary>
	/// Drops every placeholder and empties the placeholder group, then re-adds one instance per
	/// item of each Visible metadata key with a shared transformation; Hidden and Unsent items stay
	/// without instances.
	/// </summary>
	private void InternalReplacePlaceholderWithSiteMode()
	{
		using IEltadorApiScope eltadorApiScope = _instance.BeginApiScope();
		if (!eltadorApiScope.TryGetWorldApi(out var worldApi) || !eltadorApiScope.TryGetEntityGroupApi(out var entityGroupApi) || !eltadorApiScope.TryGetPlaceholderApi(out var placeholderApi))
		{
			return;
		}
		lock (RendererLocks.WorldUpdateLock)
		{
			worldApi.BeginUpdateWorld();
			placeholderApi.RemoveAllPlaceholders();
			_placeholderInstanceParams.Clear();
			ResetEntityGroup(entityGroupApi, PlaceHolderEntityGroupId);
			ModelInstanceParams sharedModelParams = ModelInstanceParams.FromMatrix(SiteContextTransformation);
			IEnumerable<(ModelEntityId, ModelInstanceParams)> instParams = from s in VisibleItems
				from l in s.Items
				select (new ModelEntityId((uint)l.Model.ModelId, (uint)l.InstanceId), sharedModelParams);
			EltadorResult[] _;
			worldApi.AddModelInstances(instParams, out _);
			entityGroupApi.AddModelInstancesToEntityGroup(EntityGroupId, instParams.Select(((ModelEntityId, ModelInstanceParams) m) => m.Item1), out _);
			worldApi.UpdateWorld();
			worldApi.EndUpdateWorld();
			worldApi.WaitForNumFramesRendered(1uL);
			_isPlaceholderVisible = false;
		}
	}

	private void ResetEntityGroup(IEltadorEntityGroupApi entityGroupApi, int entityGroupId)
	{
		// Removing and recreating the group is how it is emptied.
		entityGroupApi.RemoveEntityGroup(entityGroupId);
		entityGroupApi.CreateEntityGroup(entityGroupId);
	}

	/// <summary>
	/// Builds a matrix that moves targetSitePositionRelativeToCenter to the middle of the ungrouped
	/// entities' bounding box, rotated by rotation, which is passed through DegreeToRadian. Returns
	/// identity when the API is missing or the query fails.
	/// </summary>
	public async Task<mat4> GetAlignmentTransformationAsync(vec3 targetSitePositionRelativeToCenter, double rotation)
	{
		using IEltadorApiScope api = _instance.BeginApiScope();
		if (!api.TryGetEntityGroupApi(out IEltadorEntityGroupApi apiResult))
		{
			return mat4.Identity;
		}
		BoundingBoxResult boundingBoxResult = await apiResult.GetEntityGroupBoundingBox(UngroupedEntitiesId);
		if (boundingBoxResult.Result != EltadorResult.SUCCESS)
		{
			return mat4.Identity;
		}
		RendererApi.BoundingBox boundingBox = boundingBoxResult.BoundingBox;
		vec3 vec = vec3.Mix(boundingBox.Min, boundingBox.Max, 0.5f);
		// Applied right to left: the target goes to the origin, is rotated about Z, then
		// translated by (centre.x, -centre.z, min.y), which WorldTransformation turns into
		// (centre.x, min.y, centre.z). For a box from (0,0,0) to (10,4,6) and no rotation, the
		// target lands at (5,0,3).
		mat4 mat = mat4.Translate(vec.x, 0f - vec.z, boundingBox.Min.y) * mat4.RotateZ((float)Calculator.DegreeToRadian(rotation)) * mat4.Translate(-targetSitePositionRelativeToCenter);
		return WorldTransformation * mat;
	}

	/// <summary>
	/// Replaces terrain items by elevation triangle index: each old item is removed from the
	/// renderer if its key was sent, and new items are built and get models when sent and instances
	/// when Visible. terrainDelta is enumerated several times, so a lazy source is re-run each
	/// time; an index never sent, or a missing elevation key, throws KeyNotFoundException.
	/// </summary>
	public void UpdateTerrain(IEnumerable<SiteContextTerrainSegment> terrainDelta)
	{
		if (!terrainDelta.Any())
		{
			return;
		}
		using IEltadorApiScope eltadorApiScope = _instance.BeginApiScope();
		if (!eltadorApiScope.TryGetWorldApi(out var worldApi) || !eltadorApiScope.TryGetEntityGroupApi(out var entityGroupApi) || !eltadorApiScope.TryGetInteractionApi(out var interactionApi))
		{
			return;
		}
		worldApi.BeginUpdateWorld();
		try
		{
			lock (RendererLocks.WorldUpdateLock)
			{
				List<SiteContextRendererItem> removedItems = new List<SiteContextRendererItem>();
				MetadataVisualization metadataVisualization = _allItems[SiteContextElevationMetaData.Default];
				foreach (SiteContextTerrainSegment terrainSegment in terrainDelta)
				{
					SiteContextRendererItem rendererItem = _elevationTriangleItems[terrainSegment.ElevationTriangleIndex];
					if (metadataVisualization.State != ItemState.Unsent)
					{
						RemoveRendererItem(rendererItem);
					}
					removedItems.Add(rendererItem);
				}
				SiteContextRendererItem[] keptItems = metadataVisualization.Items.Except(removedItems).ToArray();
				// ToRendererItem also overwrites the _elevationTriangleItems entries for these
				// indices with the new items.
				SiteContextRendererItem[] newItems = terrainDelta.Select(ToRendererItem).ToArray();
				metadataVisualization.Items = keptItems.Concat(newItems).ToArray();
				if (metadataVisualization.State != ItemState.Unsent)
				{
					foreach (SiteContextRendererItem sentModel in newItems)
					{
						CreateModelInRenderer(sentModel, worldApi);
					}
				}
				if (metadataVisualization.State == ItemState.Visible)
				{
					foreach (SiteContextRendererItem sentModel in newItems)
					{
						CreateInstanceInRenderer(metadataVisualization.Data, sentModel, worldApi, entityGroupApi);
					}
				}
			}
		}
		finally
		{
			worldApi.EndUpdateWorld();
			worldApi.UpdateWorld();
		}
		// Clears the item's visual effect before taking it out of the group, the world and
		// _instanceIDs.
		void RemoveRendererItem(SiteContextRendererItem rendererItem)
		{
			int modelId = rendererItem.Model.ModelId;
			int instanceId = rendererItem.InstanceId;
			interactionApi.SetVisualEffect((RendererInstanceId)rendererItem, null);
			entityGroupApi.RemoveModelInstanceFromEntityGroup(EntityGroupId, (uint)modelId, (uint)instanceId);
			worldApi.RemoveModelInstance(modelId, instanceId);
			worldApi.RemoveModel(modelId);
			rendererItem.Model.UsageCount--;
			_instanceIDs.Remove((RendererInstanceId)rendererItem);
		}
	}

	/// <summary>
	/// Removes each stored placeholder instance and adds it again with the new transformation and
	/// its other parameters unchanged, inside one world update.
	/// </summary>
	public void UpdateSiteContextPlaceholderTransformation(mat4 updatedPlaceholderSiteContextTransformation)
	{
		using IEltadorApiScope eltadorApiScope = _instance.BeginApiScope();
		if (!eltadorApiScope.TryGetPlaceholderApi(out IEltadorPlaceholderApi placeholderApi) || !eltadorApiScope.TryGetWorldApi(out IEltadorWorldApi worldApi))
		{
			return;
		}
		PlaceholderTransformation transformation = updatedPlaceholderSiteContextTransformation.ToPlaceholderTransformation();
		lock (RendererLocks.WorldUpdateLock)
		{
			worldApi.BeginUpdateWorld();
			List<(ModelEntityId, PlaceholderInstanceParams)> movedPlaceholders = new List<(ModelEntityId, PlaceholderInstanceParams)>();
			foreach (KeyValuePair<RendererInstanceId, PlaceholderInstanceParams> placeholderInstanceParam in _placeholderInstanceParams)
			{
				PlaceholderInstanceParams instanceParams = placeholderInstanceParam.Value;
				instanceParams.Transformation = transformation;
				movedPlaceholders.Add((new ModelEntityId(placeholderInstanceParam.Key.ModelId, placeholderInstanceParam.Key.InstanceId), instanceParams));
			}
			placeholderApi.RemovePlaceholderInstances(movedPlaceholders.Select(((ModelEntityId, PlaceholderInstanceParams) p) => p.Item1), out EltadorResult[] _);
			placeholderApi.AddPlaceholderInstances(movedPlaceholders, out EltadorResult[] _);
			worldApi.UpdateWorld();
			worldApi.EndUpdateWorld();
		}
	}

	/// <summary>
	/// Returns a default bounding box when the API is missing or the query does not succeed.
	/// </summary>
	public async Task<RendererApi.BoundingBox> GetBoundingBoxAsync()
	{
		using IEltadorApiScope apiScope = _instance.BeginApiScope();
		if (apiScope.TryGetEntityGroupApi(out IEltadorEntityGroupApi entityGroupApi))
		{
			BoundingBoxResult boundingBoxResult = await entityGroupApi.GetEntityGroupBoundingBox(UngroupedEntitiesId);
			if (boundingBoxResult.Result == EltadorResult.SUCCESS)
			{
				return boundingBoxResult.BoundingBox;
			}
		}
		return default(RendererApi.BoundingBox);
	}

	/// <summary>
	/// Splits visible terrain into one model per elevation triangle.
	/// </summary>
	public void EnterInteractiveMode()
	{
		RebuildElevationMesh(merge: false);
	}

	/// <summary>
	/// Merges terrain back into one model, then turns Hidden items into Unsent by dropping their
	/// models.
	/// </summary>
	public void LeaveInteractiveMode()
	{
		RebuildElevationMesh(merge: true);
		RemoveHiddenModels();
	}

	/// <summary>
	/// Does nothing unless terrain exists and is Visible; otherwise removes the current terrain
	/// instances and models and recreates them merged or per triangle.
	/// </summary>
	private void RebuildElevationMesh(bool merge)
	{
		if (!_allItems.TryGetValue(SiteContextElevationMetaData.Default, out var elevation) || elevation.State != ItemState.Visible)
		{
			return;
		}
		using IEltadorApiScope eltadorApiScope = _instance.BeginApiScope();
		if (eltadorApiScope.TryGetWorldApi(out var worldApi) && eltadorApiScope.TryGetEntityGroupApi(out var entityGroupApi))
		{
			lock (RendererLocks.WorldUpdateLock)
			{
				worldApi.BeginUpdateWorld();
				RemoveInstances(elevation.Items, worldApi, entityGroupApi);
				CreateModelAndInstance(SiteContextElevationMetaData.Default, worldApi, entityGroupApi, merge);
				worldApi.EndUpdateWorld();
				worldApi.UpdateWorld();
				worldApi.WaitForNumFramesRendered(1uL);
			}
		}
	}
}
