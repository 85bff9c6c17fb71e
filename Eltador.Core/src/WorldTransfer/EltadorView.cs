/*
 * Keeps a renderer world in step with an exported CAD scene tree. Each update diffs the new root
 * against the last one sent. It first drops the lights, sounds and model instances at removed
 * paths, then adds lights, sounds, RPC replacements, library assets, external-document geometry,
 * massings and plain geometry at added paths. Materials are synced before geometry so that newly
 * referenced ones can be sent from _materials. Models are cached by configured definition and
 * counted through UsageCount, and any left at zero are removed at the end. Every world edit runs
 * inside an API scope, the world update lock and a Begin/Update/End bracket; when live updates are
 * off, the latest diff is stored and replayed once they are turned back on.
 */
using Eltador.Assets;
using Eltador.Assets.Customization;
using Eltador.AssetsModernApi;
using Eltador.BasicTypes;
using Eltador.Cad.Assets;
using Eltador.Cad.Documents;
using Eltador.Cad.ExportedWorld;
using Eltador.Cad.Materials;
using Eltador.EltadorSettings;
using static Eltador.EltadorSettings.Setting;
using Eltador.ExtensionMethods;
using Eltador.FileFormats.AssetFormat.Serialization;
using Eltador.IO;
using Eltador.Materials;
using Eltador.Materials.Textures;
using Eltador.Renderer;
using Eltador.RendererApi;
using Eltador.RendererApi.DataModel;
using static Eltador.RendererApi.EltadorAPI;
using FamilyClass = Eltador.RendererApi.FamilyClass;
using AssetSourceType = Eltador.Cad.Assets.AssetSourceType;
using LightDistribution = Eltador.RendererApi.EltadorAPI.LightDistribution;
using LightShape = Eltador.RendererApi.EltadorAPI.LightShape;
using Eltador.ViewManagement;
using Eltador.WorldExport;
using GlmSharp;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;

namespace Eltador.WorldTransfer;

public partial class EltadorView : ObservableObject, IEltadorView, INotifyPropertyChanged
{
	/// <summary>
	/// Cache key for renderer models. Materials, family class and mirroring are baked into the
	/// ModelData, so the same definition with a different front material, back material, family
	/// class or mirror flag needs its own renderer model.
	/// </summary>
	public sealed class ConfiguredModelDefinition : IEquatable<ConfiguredModelDefinition>
	{
		public ExportedModelDefinition Definition { get; }
		public ExportId FrontMaterial { get; }
		public ExportId BackMaterial { get; }
		public FamilyClass FamilyClass { get; }
		public bool IsMirrored { get; }

		public ConfiguredModelDefinition(ExportedModelDefinition definition, ExportId frontMaterial, ExportId backMaterial, FamilyClass familyClass, bool isMirrored)
		{
			Definition = definition;
			FrontMaterial = frontMaterial;
			BackMaterial = backMaterial;
			FamilyClass = familyClass;
			IsMirrored = isMirrored;
		}

		/// <summary>
		/// Value equality over all five members, consistent with GetHashCode, so equal
		/// configurations share one entry in _sentModels and in the massing world state.
		/// </summary>
		public bool Equals(ConfiguredModelDefinition other)
		{
			if (other is null)
				return false;
			if (ReferenceEquals(this, other))
				return true;
			return Definition.Equals(other.Definition)
				&& FrontMaterial.Equals(other.FrontMaterial)
				&& BackMaterial.Equals(other.BackMaterial)
				&& FamilyClass == other.FamilyClass
				&& IsMirrored == other.IsMirrored;
		}

		public override bool Equals(object obj)
		{
			if (obj is null)
				return false;
			if (ReferenceEquals(this, obj))
				return true;
			return obj is ConfiguredModelDefinition && Equals((ConfiguredModelDefinition)obj);
		}

		public override int GetHashCode()
		{
			// Folds the five member hashes by multiplying by 397 and XOR-ing in the next one, so
			// the order of the members affects the result.
			return (((((((Definition.GetHashCode() * 397) ^ FrontMaterial.GetHashCode()) * 397) ^ BackMaterial.GetHashCode()) * 397) ^ FamilyClass.GetHashCode()) * 397) ^ IsMirrored.GetHashCode();
		}

		/// <summary>
		/// object.Equals handles a null on either side before it calls the overridden Equals, so
		/// comparing two null references gives true.
		/// </summary>
		public static bool operator ==(ConfiguredModelDefinition left, ConfiguredModelDefinition right)
		{
			return object.Equals(left, right);
		}

		public static bool operator !=(ConfiguredModelDefinition left, ConfiguredModelDefinition right)
		{
			return !object.Equals(left, right);
		}
	}

	/// <summary>
	/// Remembers what was sent for one light, so ChangeColorOfLights can re-add it with a new
	/// colour when MaterialId, the path's front material, changes.
	/// </summary>
	private class ActiveLight
	{
		public LightParams LightParams { get; set; }
		public int EltadorId { get; set; }
		public ExportId MaterialId { get; set; }
	}

	/// <summary>
	/// An asset placement whose model could not be sent. The transform and read-only flag are kept
	/// so that ResendFailedAssetExports can place it once the asset's source changes.
	/// </summary>
	private class FailedAssetExport
	{
		public AssetModelKey AssetModelKey { get; }
		public dmat4 Transformation { get; }
		public bool IsReadonly { get; }

		public FailedAssetExport(AssetModelKey assetModelKey, dmat4 transformation, bool isReadonly)
		{
			AssetModelKey = assetModelKey;
			Transformation = transformation;
			IsReadonly = isReadonly;
		}
	}

	private readonly IEltadorInstance _instance;

	private readonly ILiveUpdatesState _liveUpdatesState;

	private readonly IEltadorMaterialCollection _materialCollection;

	private readonly IesLightCache _iesLightCache;

	private readonly ILogger _logger;

	private readonly WorldStats _worldStats;

	private readonly SmoothedMeshGenerator _smoothedMeshGenerator;

	private readonly IFavoriteViewSyncer _favoriteViewSyncer;

	private readonly IRendererAssetWorldState _rendererAssetWorldState;

	private readonly IRendererNativeMassingsWorldState _rendererNativeMassingWorldState;

	private readonly IAssetComponentResolver _assetComponentResolver;

	private readonly IAssetLibrarySourceState _assetLibrarySourceState;

	private readonly RpcParser _rpcParser;

	private readonly ISettingsDataProvider _settingsDataProvider;

	private readonly IBumpMapTypeDetector _bumpMapTypeDetector;

	private readonly CadMaterialConverter _cadMaterialConverter;

	private readonly EltadorViewIdManager _eltadorViewIdManager;

	private readonly IRendererActiveDocumentObserver _rendererActiveDocumentObserver;

	private readonly IAssetRendererDataProvider _assetRendererDataProvider;

	private readonly AssetLoader _assetLoader;

	private readonly IRpcReplacementProvider _rpcReplacementProvider;

	/// <summary>
	/// Last plane passed to ApplySectionPlane. It is only recorded when the settings API could be
	/// obtained.
	/// </summary>
	private dvec4? _appliedSectionPlane;

	/// <summary>
	/// Renderer models for plain geometry. A null value marks geometry that produced empty model
	/// data; GetUnusedModelPairs never selects null values, so such entries stay until Clear.
	/// </summary>
	private Dictionary<ConfiguredModelDefinition, SentModel> _sentModels = new Dictionary<ConfiguredModelDefinition, SentModel>();

	/// <summary>
	/// Path to instance, and the reverse map below it. StoreEntityPathInstance and
	/// RemoveEntityPathInstance keep the two in step.
	/// </summary>
	private Dictionary<EntityPath, SentModelInstance> _instances = new Dictionary<EntityPath, SentModelInstance>();

	private Dictionary<RendererInstanceId, EntityPath> _entityIdPaths = new Dictionary<RendererInstanceId, EntityPath>();

	private Dictionary<EntityPath, ActiveLight> _lights = new Dictionary<EntityPath, ActiveLight>();

	/// <summary>
	/// Path to renderer sound id, so that a sound which is removed and re-added in the same diff
	/// can keep its id.
	/// </summary>
	private Dictionary<EntityPath, int> _sounds = new Dictionary<EntityPath, int>();

	/// <summary>
	/// Which external-document geometry sits at each path; the counts below say how many paths
	/// share one geometry.
	/// </summary>
	private Dictionary<EntityPath, ExportedGeometryFromExternalDocument> _externalDocumentGeometries = new Dictionary<EntityPath, ExportedGeometryFromExternalDocument>();

	private Dictionary<ExportedRpc, SentModel> _sentRpcs = new Dictionary<ExportedRpc, SentModel>();

	/// <summary>
	/// Asset placements waiting for a retry, keyed by the path they belong to.
	/// </summary>
	private Dictionary<EntityPath, FailedAssetExport> _failedAssetExports = new Dictionary<EntityPath, FailedAssetExport>();

	/// <summary>
	/// Tree sent by the last update and the baseline for the next TreeDifferences. Clear resets it
	/// to null before a full resend.
	/// </summary>
	private ExportedModelInstance _root;

	/// <summary>
	/// Every material known by export id. This includes asset materials (AssetMaterialId), added by
	/// SendAsset, and external-document materials, added by SendGeometry.
	/// </summary>
	private readonly Dictionary<ExportId, WorldGraphMaterial> _materials = new Dictionary<ExportId, WorldGraphMaterial>();

	/// <summary>
	/// Renderer model id to the renderer material ids that the asset model uses. These are removed
	/// together with the model in RemoveModelMaterials.
	/// </summary>
	private Dictionary<int, int[]> _assetMaterials = new Dictionary<int, int[]>();

	/// <summary>
	/// Ids in _materials that came from external-document geometry. SendMaterials skips them when
	/// they are absent from the main export, because their lifetime follows the geometry use counts
	/// instead.
	/// </summary>
	private readonly HashSet<ExportId> _externalDocumentMaterialIds = new HashSet<ExportId>();

	private readonly Dictionary<ExportedGeometryFromExternalDocument, int> _externalDocumentGeometryUseCounts = new Dictionary<ExportedGeometryFromExternalDocument, int>();

	private bool _isUpdating;

	/// <summary>
	/// Deferred diff recorded while live updates are off. Every update path clears it in a finally
	/// block, so a stale deferral is never replayed over newer state.
	/// </summary>
	private Action _pendingDiffUpdate;

	public IReadOnlyDictionary<EntityPath, SentModelInstance> Instances => _instances;

	public IReadOnlyDictionary<RendererInstanceId, EntityPath> RendererIdPathLookup => _entityIdPaths;

	public bool IsUpdateInProgress
	{
		get
		{
			return _isUpdating;
		}
		set
		{
			SetProperty(ref _isUpdating, value, "IsUpdateInProgress");
		}
	}

	public event EventHandler<WorldTransferEventArgs> UpdateStarted;

	public event EventHandler<WorldTransferEventArgs> UpdateComplete;

	public event EventHandler<WorldTransferEventArgs> SendingGeometry;

	public event EventHandler<WorldTransferEventArgs> InitialUpdateCompleted;

	public event EventHandler<AssetDownloadFailedEventArgs> AssetDownloadFailed;

	/// <summary>
	/// Wires the dependencies and subscribes to live-update, asset-source and setting changes.
	/// hostVersionReader is only read here, to decide on the setting subscription.
	/// </summary>
	public EltadorView(IEltadorInstance instance, ILiveUpdatesState liveUpdatesState, IEltadorMaterialCollection materialCollection, IesLightCache iesLightCache, ILogger logger, WorldStats worldStats, SmoothedMeshGenerator smoothedMeshGenerator, IFavoriteViewSyncer favoriteViewSyncer, IRendererAssetWorldState rendererAssetWorldState, IRendererNativeMassingsWorldState rendererNativeMassingWorldState, IAssetComponentResolver assetComponentResolver, IAssetLibrarySourceState assetLibrarySourceState, RpcParser rpcParser, ISettingsDataProvider settingsDataProvider, IHostVersionReader hostVersionReader, IBumpMapTypeDetector bumpMapTypeDetector, CadMaterialConverter cadMaterialConverter, EltadorViewIdManager eltadorViewIdManager, IRendererActiveDocumentObserver rendererActiveDocumentObserver, IAssetRendererDataProvider assetRendererDataProvider, AssetLoader assetLoader, IRpcReplacementProvider rpcReplacementProvider)
	{
		_instance = instance;
		_liveUpdatesState = liveUpdatesState;
		_materialCollection = materialCollection;
		_iesLightCache = iesLightCache;
		_logger = logger;
		_worldStats = worldStats;
		_smoothedMeshGenerator = smoothedMeshGenerator;
		_favoriteViewSyncer = favoriteViewSyncer;
		_rendererAssetWorldState = rendererAssetWorldState;
		_rendererNativeMassingWorldState = rendererNativeMassingWorldState;
		_assetComponentResolver = assetComponentResolver;
		_assetLibrarySourceState = assetLibrarySourceState;
		_rpcParser = rpcParser;
		_settingsDataProvider = settingsDataProvider;
		_bumpMapTypeDetector = bumpMapTypeDetector;
		_cadMaterialConverter = cadMaterialConverter;
		_eltadorViewIdManager = eltadorViewIdManager;
		_rendererActiveDocumentObserver = rendererActiveDocumentObserver;
		_assetRendererDataProvider = assetRendererDataProvider;
		_rpcReplacementProvider = rpcReplacementProvider;
		_assetLoader = assetLoader;
		bool revitHost = hostVersionReader.HostName == "Revit";
		// Any property change is handled, but only a state with live updates enabled triggers the
		// replay of a deferred diff.
		_liveUpdatesState.PropertyChanged += delegate
		{
			if (_liveUpdatesState.LiveUpdatesEnabled)
			{
				ReenableLiveUpdates();
			}
		};
		_assetLibrarySourceState.LibrarySourceConfigurationChanged += OnAssetLibrarySourceConfigurationChanged;
		// The material-selection setting is only followed when the host name matched the value
		// compared above.
		if (revitHost)
		{
			_settingsDataProvider.CurrentSettingsData.SettingChanged += OnSettingChanged;
		}
	}

	/// <summary>
	/// Re-sends the already sent assets of the changed source and retries failed placements from
	/// it. This is skipped while live updates are off or the renderer instance is not running.
	/// </summary>
	private void OnAssetLibrarySourceConfigurationChanged(object sender, AssetSourceEventArgs e)
	{
		if (!_liveUpdatesState.LiveUpdatesEnabled || !_instance.IsRunning)
		{
			return;
		}
		IEnumerable<AssetModelKey> assetIdsForSourceType = _rendererAssetWorldState.GetSentAssetsIdsForSourceType(e.AssetSource);
		if (assetIdsForSourceType.Any())
		{
			// The event's source value is cast between the two AssetSourceType enums used in this
			// class.
			UpdateAssets(assetIdsForSourceType, (AssetSourceType)e.AssetSource);
		}
		ResendFailedAssetExports((AssetSourceType)e.AssetSource);
	}

	/// <summary>
	/// MaterialSelection decides whether SendMaterial picks the main or the alternative material,
	/// so every known material is converted and sent again.
	/// </summary>
	private void OnSettingChanged(object sender, SettingChangedEventArgs e)
	{
		if (e.SettingType == typeof(Setting.MaterialSelection))
		{
			using IEltadorApiScope apiScope = _instance.BeginApiScope();
			if (apiScope.TryGetWorldApi(out var worldApi))
			{
				ResendAllMaterials(worldApi);
			}
		}
	}

	/// <summary>
	/// Uses the document the active-document observer currently reports.
	/// </summary>
	public void SendDiffUpdate(ExportedModelInstance root, IDictionary<ExportId, WorldGraphMaterial> materials, bool forceUpdate = false)
	{
		SendDiffUpdate(_rendererActiveDocumentObserver.Source, root, materials, forceUpdate);
	}

	/// <summary>
	/// With live updates off and forceUpdate false, nothing is sent. Instead a closure is stored
	/// that replays this call later with the same document and root and a copy of the materials
	/// dictionary, so later changes to the caller's dictionary do not leak in. The replay passes no
	/// forceUpdate, so it only sends while live updates are enabled.
	/// </summary>
	private void SendDiffUpdate(ICadDocument document, ExportedModelInstance root, IDictionary<ExportId, WorldGraphMaterial> materials, bool forceUpdate = false)
	{
		WorldTransferEventArgs eventArgs = new WorldTransferEventArgs(document, isNewModel: false);
		if (forceUpdate || _liveUpdatesState.LiveUpdatesEnabled)
		{
			using (IEltadorApiScope iEltadorApiScope = _instance.BeginApiScope())
			{
				this.UpdateStarted?.Invoke(this, eventArgs);
				IsUpdateInProgress = true;
				try
				{
					if (!iEltadorApiScope.TryGetWorldApi(out var worldApi))
					{
						return;
					}
					Export(document, root, materials, worldApi);
				}
				finally
				{
					// Any attempted update supersedes an earlier deferred one.
					_pendingDiffUpdate = null;
					IsUpdateInProgress = false;
				}
			}
			this.UpdateComplete?.Invoke(this, eventArgs);
			return;
		}
		Dictionary<ExportId, WorldGraphMaterial> materialsCopy = new Dictionary<ExportId, WorldGraphMaterial>(materials);
		_pendingDiffUpdate = delegate
		{
			SendDiffUpdate(document, root, materialsCopy);
		};
	}

	/// <summary>
	/// Materials are synced before geometry because the MaterialAdded handler in
	/// SendGeometryAndNewlyUsedMaterials looks new materials up in _materials. The lock keeps this
	/// bracket from interleaving with other world updates.
	/// </summary>
	public void Export(ICadDocument document, ExportedModelInstance root, IDictionary<ExportId, WorldGraphMaterial> materials, IEltadorWorldApi worldApi)
	{
		lock (RendererLocks.WorldUpdateLock)
		{
			worldApi.BeginUpdateWorld();
			SendMaterials(materials, worldApi);
			SendGeometryAndNewlyUsedMaterials(root, worldApi, new WorldTransferEventArgs(document, isNewModel: false));
			worldApi.UpdateWorld();
			worldApi.EndUpdateWorld();
		}
	}

	/// <summary>
	/// Full resend. The renderer world and all local bookkeeping are cleared, so _root is null and
	/// the diff starts from nothing. Then default materials, the export's materials, the geometry
	/// and favourite views are sent. InitialUpdateCompleted is passed to UpdateWorld as a callback
	/// instead of being raised directly.
	/// </summary>
	public void SendNewModel(ICadDocument document, ExportedModelInstance root, IDictionary<ExportId, WorldGraphMaterial> materials)
	{
		WorldTransferEventArgs eventArgs = new WorldTransferEventArgs(document, isNewModel: true);
		using (IEltadorApiScope iEltadorApiScope = _instance.BeginApiScope())
		{
			if (!iEltadorApiScope.TryGetWorldApi(out var worldApi))
			{
				// Without a world API the deferred diff is still discarded, because it belonged to
				// the previous model.
				_pendingDiffUpdate = null;
				return;
			}
			IsUpdateInProgress = true;
			this.UpdateStarted?.Invoke(this, eventArgs);
			try
			{
				lock (RendererLocks.WorldUpdateLock)
				{
					worldApi.BeginUpdateWorld();
					worldApi.ClearWorld();
					Clear();
					_materialCollection.SendDefaultMaterials(worldApi);
					SendMaterials(materials, worldApi);
					SendGeometryAndNewlyUsedMaterials(root, worldApi, eventArgs);
					_favoriteViewSyncer.SendToEltador();
					worldApi.UpdateWorld(delegate
					{
						this.InitialUpdateCompleted?.Invoke(this, eventArgs);
					});
					worldApi.EndUpdateWorld();
				}
			}
			finally
			{
				_pendingDiffUpdate = null;
				IsUpdateInProgress = false;
			}
		}
		this.UpdateComplete?.Invoke(this, eventArgs);
	}

	/// <summary>
	/// Keys whose model is not currently sent are dropped before the shared update.
	/// </summary>
	public void UpdateAssets(IEnumerable<AssetModelKey> keys, AssetSourceType assetSourceType)
	{
		UpdateAssetsShared(keys.Select(delegate(AssetModelKey key)
		{
			_rendererAssetWorldState.TryGetModel(key, out var model);
			return model;
		}).Where((SentAssetModel m) => m != null).ToArray());
	}

	/// <summary>
	/// Collects every sent model of each asset id for the given source, so all of its customisation
	/// variants are reloaded.
	/// </summary>
	public void UpdateAssets(IEnumerable<Guid> assetIds, AssetSourceType assetSourceType)
	{
		UpdateAssetsShared(assetIds.SelectMany(delegate(Guid id)
		{
			_rendererAssetWorldState.TryGetModels(id, assetSourceType, out var models);
			return models;
		}).ToArray());
	}

	private void UpdateAssetsShared(ICollection<SentAssetModel> modelsToUpdate)
	{
		// An empty set opens no API scope and raises no events.
		if (!modelsToUpdate.Any())
		{
			return;
		}
		WrapInWorldUpdate(delegate(IEltadorWorldApi worldApi)
		{
			foreach (SentAssetModel item in modelsToUpdate)
			{
				UpdateAssetModel(item, worldApi);
			}
		});
	}

	private void ResendFailedAssetExports(AssetSourceType assetSourceType)
	{
		// A snapshot list, because successful retries remove entries from _failedAssetExports
		// inside the loop.
		List<KeyValuePair<EntityPath, FailedAssetExport>> failedExports = _failedAssetExports.Where((KeyValuePair<EntityPath, FailedAssetExport> kvp) => kvp.Value.AssetModelKey.Source == assetSourceType).ToList();
		if (failedExports.Any())
		{
			WrapInWorldUpdate(delegate(IEltadorWorldApi worldApi)
			{
				foreach (var item in failedExports)
				{
					EntityPath key = item.Key;
					FailedAssetExport value = item.Value;
					// SendAssetOrGetExisting reuses a model that another placement may already
					// have sent in this pass. Placements that still fail stay recorded for the
					// next change of their source.
					if (SendAssetOrGetExisting(value.AssetModelKey, worldApi, ToAssetRendererDataPath(value.AssetModelKey)) is SentAssetModel sentAssetModel)
					{
						SentModelInstance sentModelInstance = SendModelInstance(sentAssetModel, ToModelInstanceParams(value.Transformation), worldApi);
						StoreEntityPathInstance(key, sentModelInstance);
						_rendererAssetWorldState.AddAssetInstance(sentModelInstance, value.Transformation, value.IsReadonly);
						_failedAssetExports.Remove(key);
					}
				}
			});
		}
	}

	/// <summary>
	/// Shared bracket for asset updates: events with no document, the update flag, the world lock
	/// and Begin/Update/End. When no world API is available, nothing runs and no events are raised.
	/// </summary>
	private void WrapInWorldUpdate(Action<IEltadorWorldApi> action)
	{
		using IEltadorApiScope iEltadorApiScope = _instance.BeginApiScope();
		if (!iEltadorApiScope.TryGetWorldApi(out var worldApi))
		{
			return;
		}
		WorldTransferEventArgs eventArgs = new WorldTransferEventArgs(null, isNewModel: false);
		this.UpdateStarted?.Invoke(this, eventArgs);
		IsUpdateInProgress = true;
		try
		{
			lock (RendererLocks.WorldUpdateLock)
			{
				worldApi.BeginUpdateWorld();
				action(worldApi);
				worldApi.UpdateWorld();
				worldApi.EndUpdateWorld();
			}
		}
		finally
		{
			_pendingDiffUpdate = null;
			IsUpdateInProgress = false;
		}
		this.UpdateComplete?.Invoke(this, eventArgs);
	}

	/// <summary>
	/// Reloads one asset model under a new model id. The new model is built while the old one still
	/// exists, its instances are moved across, and only then is the old model removed.
	/// </summary>
	private void UpdateAssetModel(SentAssetModel model, IEltadorWorldApi worldApi)
	{
		int modelId = model.ModelId;
		AssetModelKey key = model;
		string assetRendererDataPath = ToAssetRendererDataPath(key);
		SentAssetModel sentAssetModel = SendAsset(key, worldApi, assetRendererDataPath, reload: true);
		// For a remote asset that failed to load, when offline assets are off, downloads this one
		// variant into the cache and retries once if the download reports any success.
		if (sentAssetModel == null && key.Source == AssetSourceType.Remote && !_settingsDataProvider.CurrentSettingsData.GetValue<UseOfflineAssets, bool>())
		{
			Guid[] variantIds = new Guid[1] { key.VariantId };
			if (_assetRendererDataProvider.DownloadAssetsToCacheAsync(variantIds).GetAwaiter().GetResult().Succeeded.Any())
			{
				sentAssetModel = SendAsset(key, worldApi, assetRendererDataPath, reload: true);
			}
		}
		// Still unavailable: each instance of the old model that has a placeholder transform is
		// recorded as a failed export, so a later source change can place it again.
		if (sentAssetModel == null)
		{
			_logger.LogError($"Asset data for asset id '{key.VariantId}' is unavailable.");
			foreach (KeyValuePair<EntityPath, SentModelInstance> item in (from x in _instances
				where x.Value.Model == model
				select x).ToArray())
			{
				RendererInstanceId instanceId = item.Value;
				if (_rendererAssetWorldState.TryGetPlaceholderTransform(instanceId, out var transform))
				{
					bool isReadonly = _rendererAssetWorldState.IsAssetInstanceReadOnly(instanceId);
					_failedAssetExports[item.Key] = new FailedAssetExport(key, transform, isReadonly);
				}
			}
		}
		// With a null updated model this only removes the old instances.
		UpdateAssetInstances(model, sentAssetModel, worldApi);
		worldApi.RemoveModel(modelId);
		// Removes only the old model's materials that the new model does not also use. For
		// example, old [5, 6, 7] and new [6, 8] leave [5, 7] to be removed from the renderer
		// below.
		if (sentAssetModel != null && _assetMaterials.TryGetValue(modelId, out var oldModelMaterials) && _assetMaterials.TryGetValue(sentAssetModel.ModelId, out var newModelMaterials))
		{
			_assetMaterials[modelId] = oldModelMaterials.Except(newModelMaterials).ToArray();
		}
		RemoveModelMaterials(modelId, worldApi);
	}

	/// <summary>
	/// Moves every instance of oldModel to updatedModel at the same path, keeping the transform and
	/// read-only flag stored in the asset world state. When updatedModel is null or no asset
	/// instance is recorded, the instance is only removed.
	/// </summary>
	private void UpdateAssetInstances(SentModel oldModel, SentModel updatedModel, IEltadorWorldApi worldApi)
	{
		using (_rendererAssetWorldState.BeginEditingScope())
		{
			// ToArray snapshots the matches, because RemoveEntityPathInstance and
			// StoreEntityPathInstance change _instances during the loop.
			foreach (KeyValuePair<EntityPath, SentModelInstance> item in (from x in _instances
				where x.Value.Model == oldModel
				select x).ToArray())
			{
				EntityPath key = item.Key;
				SentModelInstance value = item.Value;
				void RemoveCurrentInstance()
				{
					worldApi.RemoveModelInstance(oldModel.ModelId, value.InstanceId);
					// This mirrors the UsageCount++ done in SendModelInstance.
					oldModel.UsageCount--;
					_rendererAssetWorldState.RemoveAssetInstance(value);
					RemoveEntityPathInstance(key, value);
				}
				if (updatedModel != null && _rendererAssetWorldState.TryGetAssetInstance(value, out var assetInstance))
				{
					bool isReadonly = _rendererAssetWorldState.IsAssetInstanceReadOnly(value);
					RemoveCurrentInstance();
					SentModelInstance sentModelInstance = SendModelInstance(updatedModel, ToModelInstanceParams(assetInstance.Item2), worldApi);
					_rendererAssetWorldState.AddAssetInstance(sentModelInstance, assetInstance.Item2, isReadonly);
					StoreEntityPathInstance(key, sentModelInstance);
				}
				else
				{
					RemoveCurrentInstance();
				}
			}
		}
	}

	/// <summary>
	/// Sends the plane as four space-separated invariant-culture numbers. For example, (0, 0, 1,
	/// -2.5) becomes "0 0 1 -2.5", and null sends "0 0 0 0".
	/// </summary>
	public void ApplySectionPlane(dvec4? sectionPlane)
	{
		using IEltadorApiScope iEltadorApiScope = _instance.BeginApiScope();
		if (!iEltadorApiScope.TryGetSettingsApi(out var settingsApi))
		{
			return;
		}
		_appliedSectionPlane = sectionPlane;
		if (!sectionPlane.HasValue)
		{
			settingsApi.SetSettingsValue("r_sectionPlane", "0 0 0 0");
		}
		else
		{
			settingsApi.SetSettingsValue("r_sectionPlane", string.Join(" ", sectionPlane.Value.Values.Select((double x) => x.ToString(CultureInfo.InvariantCulture))));
		}
	}

	public dvec4? GetAppliedSectionPlane()
	{
		return _appliedSectionPlane;
	}

	private void ReenableLiveUpdates()
	{
		// The replayed SendDiffUpdate clears _pendingDiffUpdate in its own finally block.
		_pendingDiffUpdate?.Invoke();
	}

	/// <summary>
	/// Resets only local bookkeeping and the shared world-state objects; the renderer world itself
	/// is cleared by the caller with ClearWorld.
	/// </summary>
	private void Clear()
	{
		_root = null;
		_sentModels.Clear();
		_sentRpcs.Clear();
		_instances.Clear();
		_entityIdPaths.Clear();
		_failedAssetExports.Clear();
		_rendererAssetWorldState.ClearAllAssetInstances();
		_rendererAssetWorldState.ClearAllModels();
		_rendererNativeMassingWorldState.ClearAllInstances();
		_rendererNativeMassingWorldState.ClearAllModels();
		_materials.Clear();
		_assetMaterials.Clear();
		_externalDocumentMaterialIds.Clear();
		_materialCollection.Clear();
		_lights.Clear();
		_sounds.Clear();
		_externalDocumentGeometries.Clear();
		_externalDocumentGeometryUseCounts.Clear();
	}

	/// <summary>
	/// Diffs the export's materials against _materials. Asset materials are left out of the
	/// comparison because asset models own them. An entry counts as changed when its key is new or
	/// its object is a different reference, so a rebuilt but equal material is still sent. Keys
	/// left over from the previous set are removed from the renderer unless they belong to
	/// external-document geometry. For example, previous {A, B} and new {A same object, C} give
	/// changed {C} and removed {B}.
	/// </summary>
	private void SendMaterials(IDictionary<ExportId, WorldGraphMaterial> materials, IEltadorWorldApi worldApi)
	{
		Dictionary<ExportId, WorldGraphMaterial> previousMaterials = new Dictionary<ExportId, WorldGraphMaterial>(_materials);
		Dictionary<ExportId, WorldGraphMaterial> changedMaterials = new Dictionary<ExportId, WorldGraphMaterial>();
		foreach (ExportId assetMaterialId in previousMaterials.Keys.Where((ExportId k) => k.Id is AssetMaterialId).ToArray())
		{
			previousMaterials.Remove(assetMaterialId);
		}
		foreach (KeyValuePair<ExportId, WorldGraphMaterial> material in materials)
		{
			if (!previousMaterials.TryGetValue(material.Key, out var previousMaterial) || !object.ReferenceEquals(previousMaterial, material.Value))
			{
				_materials[material.Key] = material.Value;
				changedMaterials[material.Key] = material.Value;
			}
			previousMaterials.Remove(material.Key);
		}
		foreach (KeyValuePair<ExportId, WorldGraphMaterial> removedMaterial in previousMaterials)
		{
			ExportId key = removedMaterial.Key;
			if (!_externalDocumentMaterialIds.Contains(key))
			{
				RemoveMaterial(worldApi, key);
			}
		}
		foreach (KeyValuePair<ExportId, WorldGraphMaterial> changedMaterial in changedMaterials)
		{
			// ChangeMaterial only sends ids that already have a renderer id; the rest are sent
			// when geometry first uses them.
			ChangeMaterial(worldApi, changedMaterial.Key, changedMaterial.Value);
		}
		ChangeColorOfLights(changedMaterials, worldApi);
	}

	/// <summary>
	/// Re-sends everything in _materials, asset materials included, without touching geometry.
	/// </summary>
	private void ResendAllMaterials(IEltadorWorldApi worldApi)
	{
		lock (RendererLocks.WorldUpdateLock)
		{
			worldApi.BeginUpdateWorld();
			foreach (KeyValuePair<ExportId, WorldGraphMaterial> material in _materials)
			{
				ChangeMaterial(worldApi, material.Key, material.Value);
			}
			worldApi.UpdateWorld();
			worldApi.EndUpdateWorld();
		}
	}

	private void ChangeMaterial(IEltadorWorldApi worldApi, ExportId id, WorldGraphMaterial material)
	{
		if (_materialCollection.HasId(id, out var eltadorId))
		{
			SendMaterial(worldApi, material, eltadorId);
		}
	}

	/// <summary>
	/// Converts a material for the renderer. The alternative material is used when one exists and
	/// the selection setting is GRAPHICS.
	/// </summary>
	private EltadorResult SendMaterial(IEltadorWorldApi worldApi, WorldGraphMaterial worldGraphMaterial, int eltadorId)
	{
		Material material = worldGraphMaterial.MainMaterial;
		if (worldGraphMaterial.AlternativeMaterial != null && _settingsDataProvider.CurrentSettingsData.GetValue<Setting.MaterialSelection, BasicTypes.MaterialSelection>() == BasicTypes.MaterialSelection.GRAPHICS)
		{
			material = worldGraphMaterial.AlternativeMaterial;
		}
		ExportedMaterial exportedMaterial = _cadMaterialConverter.Convert(material);
		MaterialParameter materialParameter = exportedMaterial.Material;
		// When the converter supplied a displacement height, the bump texture is inspected. A map
		// detected as plain bump is sent as displacement with that height. If detection fails, the
		// kind the converter set is kept.
		if (exportedMaterial.UpgradedBumpToDisplacementHeight.HasValue)
		{
			try
			{
				materialParameter.bumpMapKind = _bumpMapTypeDetector.DetectBumpMapType(exportedMaterial.Texture.BumpTexture.File);
			}
			catch
			{
			}
			if (materialParameter.bumpMapKind == BumpMapKind.BUMP)
			{
				materialParameter.bumpAmount = (float)exportedMaterial.UpgradedBumpToDisplacementHeight.Value;
				materialParameter.bumpMapKind = BumpMapKind.DISPLACEMENT;
			}
		}
		TextureParams texture = exportedMaterial.Texture;
		return worldApi.AddMaterial(eltadorId, ref materialParameter, ref texture);
	}

	private void RemoveMaterial(IEltadorWorldApi worldApi, ExportId id)
	{
		if (_materialCollection.RemoveId(id, out var eltadorId))
		{
			worldApi.RemoveMaterial(eltadorId);
		}
	}

	/// <summary>
	/// Re-colours lights whose front material changed, by removing and re-adding each one with the
	/// material's diffuse colour. A light the renderer reports as missing is dropped from _lights
	/// instead. ToList lets the loop remove entries.
	/// </summary>
	private void ChangeColorOfLights(Dictionary<ExportId, WorldGraphMaterial> changedMaterials, IEltadorWorldApi worldApi)
	{
		if (changedMaterials.Count == 0)
		{
			return;
		}
		foreach (KeyValuePair<EntityPath, ActiveLight> item in _lights.ToList())
		{
			ActiveLight light = item.Value;
			if (!light.MaterialId.HasValue || !changedMaterials.TryGetValue(light.MaterialId, out var changedMaterial))
			{
				continue;
			}
			if (worldApi.RemoveLight(light.EltadorId) == EltadorResult.LIGHT_DOES_NOT_EXIST)
			{
				_lights.Remove(item.Key);
				continue;
			}
			LightParams lightParams = light.LightParams;
			dvec3 diffuseColor = GetDiffuseColor(changedMaterial.MainMaterial);
			lightParams.red = (float)diffuseColor.r;
			lightParams.green = (float)diffuseColor.g;
			lightParams.blue = (float)diffuseColor.b;
			light.LightParams = lightParams;
			worldApi.AddLight(light.EltadorId, ref lightParams);
		}
	}

	private void SendGeometryAndNewlyUsedMaterials(ExportedModelInstance root, IEltadorWorldApi worldApi, WorldTransferEventArgs eventArgs)
	{
		// Sends a material the moment geometry first registers it with the collection, reading it
		// from _materials. Asset materials are skipped because SendAsset sends them itself.
		void NewlyUsedExternalDocumentMaterialHandler(object sender, MaterialAddedEventArgs args)
		{
			if (!(args.ExportId.Id is AssetMaterialId))
			{
				if (_materials.TryGetValue(args.ExportId, out var material))
				{
					SendMaterial(worldApi, material, args.EltadorId);
				}
				else
				{
					_logger.LogWarning($"Material {args.ExportId} was not exported");
				}
			}
		}
		_materialCollection.MaterialAdded += NewlyUsedExternalDocumentMaterialHandler;
		try
		{
			SendGeometry(root, worldApi, eventArgs);
		}
		finally
		{
			// Unsubscribing in finally keeps this handler, and the worldApi it captures, from
			// outliving the call.
			_materialCollection.MaterialAdded -= NewlyUsedExternalDocumentMaterialHandler;
		}
	}

	/// <summary>
	/// Applies one tree diff in phases. It handles removed paths, downloads needed assets, adds new
	/// content, cleans up external-document materials, drops leftover sounds and removes models
	/// with no remaining uses. _root is updated last.
	/// </summary>
	private void SendGeometry(ExportedModelInstance root, IEltadorWorldApi worldApi, WorldTransferEventArgs eventArgs)
	{
		TreeDifferences differences = new TreeDifferences(_root, root);
		EntityPath[] removedPaths = differences.RemovedPaths.ToArray();
		// Sounds at removed paths are held here instead of being removed. If the same path is
		// added again in this diff, its id is reused through UpdateSoundSource; whatever remains
		// is removed after the loop.
		Dictionary<EntityPath, int> soundHolder = new Dictionary<EntityPath, int>();
		// External geometries whose use count reached zero in this diff. Re-adding one in the same
		// diff takes it out of this set, so its materials are neither dropped nor added again.
		HashSet<ExportedGeometryFromExternalDocument> releasedExternalGeometries = new HashSet<ExportedGeometryFromExternalDocument>();
		this.SendingGeometry?.Invoke(this, eventArgs);
		using (_rendererAssetWorldState.BeginEditingScope())
		{
			for (int i = 0; i < removedPaths.Length; i++)
			{
				EntityPath instancePath = removedPaths[i];
				if (_lights.TryGetValue(instancePath, out var light))
				{
					worldApi.RemoveLight(light.EltadorId);
					_lights.Remove(instancePath);
				}
				if (_sounds.TryGetValue(instancePath, out var soundId))
				{
					soundHolder[instancePath] = soundId;
				}
				if (_externalDocumentGeometries.TryGetValue(instancePath, out var externalGeometry))
				{
					_externalDocumentGeometries.Remove(instancePath);
					if (--_externalDocumentGeometryUseCounts[externalGeometry] == 0)
					{
						_externalDocumentGeometryUseCounts.Remove(externalGeometry);
						releasedExternalGeometries.Add(externalGeometry);
					}
				}
				if (_instances.TryGetValue(instancePath, out var sentInstance))
				{
					worldApi.RemoveModelInstance(sentInstance.Model.ModelId, sentInstance.InstanceId);
					// A model already at zero uses is not decremented further; a warning is logged
					// instead.
					if (sentInstance.Model.UsageCount == 0)
					{
						_logger.LogWarning($"Negative usage count for {sentInstance.Model.ModelId}");
					}
					else
					{
						sentInstance.Model.UsageCount--;
					}
					RemoveInstanceFromCache(instancePath);
				}
			}
			PathedModelDefinition[] addedModels = differences.AddedModels.ToArray();
			// One replacement lookup per distinct RPC guid, shared by every path that uses it.
			Dictionary<string, RpcReplacement> rpcReplacements = addedModels.Select((PathedModelDefinition x) => x.Definition.Content).OfType<ExportedRpc>().Select((ExportedRpc r) => r.Guid)
				.Distinct()
				.ToDictionary((string r) => r, (string r) => _rpcParser.Get(r));
			// Downloads run before the loop so that the sends below find the asset and replacement
			// files in the cache.
			DownloadAssets(addedModels, rpcReplacements);
			Dictionary<ExportId, WorldGraphMaterial> addedExternalDocumentMaterials = new Dictionary<ExportId, WorldGraphMaterial>();
			List<ExportedGeometryFromExternalDocument> addedExternalGeometries = new List<ExportedGeometryFromExternalDocument>();
			foreach (PathedModelDefinition pathedModelDefinition in addedModels)
			{
				if (pathedModelDefinition.Definition.Content is ExportedLight exportedLight)
				{
					LightParams lightParams = AdjustLight(exportedLight, pathedModelDefinition.EvaluatedPath);
					int id = _eltadorViewIdManager.LightIds.GetId();
					worldApi.AddLight(id, ref lightParams);
					_lights[pathedModelDefinition.Path] = new ActiveLight
					{
						EltadorId = id,
						LightParams = lightParams,
						MaterialId = pathedModelDefinition.EvaluatedPath.FrontMaterial
					};
					continue;
				}
				if (pathedModelDefinition.Definition.Content is ExportedSound exportedSound)
				{
					SoundSourceParams soundSourceParams = AdjustSound(exportedSound, pathedModelDefinition.EvaluatedPath);
					if (soundHolder.TryGetValue(pathedModelDefinition.Path, out var heldSoundId))
					{
						soundSourceParams.id = heldSoundId;
						worldApi.UpdateSoundSource(soundSourceParams);
						soundHolder.Remove(pathedModelDefinition.Path);
					}
					else
					{
						int newSoundId = _eltadorViewIdManager.SoundIds.GetId();
						soundSourceParams.id = newSoundId;
						worldApi.AddSoundSource(soundSourceParams);
						_sounds[pathedModelDefinition.Path] = newSoundId;
					}
					continue;
				}
				if (pathedModelDefinition.Definition.Content is ExportedRpc exportedRpc)
				{
					RpcReplacement rpcReplacement = rpcReplacements[exportedRpc.Guid];
					// An empty identifier means the parser found no replacement; the RPC is then
					// skipped.
					if (rpcReplacement.Identifier == default(Guid))
					{
						_logger.LogWarning("No replacement asset found for rpc with id: " + exportedRpc.Guid);
						continue;
					}
					SentModel sentModel = SendRpc(exportedRpc, rpcReplacement, worldApi, _rpcReplacementProvider.GetPathToCachedAssetModel(rpcReplacement.Identifier));
					dmat4 transformation = pathedModelDefinition.EvaluatedPath.Transform;
					// Rotation about the local Z axis by an angle in [0, 2π). The angle is seeded
					// from the hash of the instance's translation (transform applied to the W unit
					// vector), so the same position gives the same angle in every update.
					if (rpcReplacement.RandomRotation)
					{
						dvec4 dvec = transformation * dvec4.UnitW;
						double rotationAngle = new Random(dvec.xyz.GetHashCode()).NextDouble() * (Math.PI * 2.0);
						transformation *= dmat4.RotateZ(rotationAngle);
					}
					SentModelInstance sentModelInstance = SendModelInstance(sentModel, ToModelInstanceParams(transformation), worldApi);
					StoreEntityPathInstance(pathedModelDefinition.Path, sentModelInstance);
					_rendererAssetWorldState.AddRpcReplacementAssetInstance(sentModelInstance, transformation, isReadonly: true);
					continue;
				}
				if (pathedModelDefinition.Definition.Content is ExportedAsset exportedAsset)
				{
					// The key includes the path's parametric options, so each customisation gets
					// its own asset model.
					AssetModelKey assetModelKey = new AssetModelKey(exportedAsset.Id, exportedAsset.Source, pathedModelDefinition.EvaluatedPath.AssetParametricOptionsData);
					string assetRendererDataPath = ToAssetRendererDataPath(assetModelKey);
					SentAssetModel sentAssetModel = SendAssetOrGetExisting(assetModelKey, worldApi, assetRendererDataPath);
					dmat4 transform = pathedModelDefinition.EvaluatedPath.Transform;
					bool isReadonly = pathedModelDefinition.EvaluatedPath.IsReadonly;
					if (sentAssetModel != null)
					{
						SentModelInstance sentModelInstance = SendModelInstance(sentAssetModel, ToModelInstanceParams(transform), worldApi);
						StoreEntityPathInstance(pathedModelDefinition.Path, sentModelInstance);
						_rendererAssetWorldState.AddAssetInstance(sentModelInstance, transform, isReadonly);
					}
					else
					{
						_failedAssetExports[pathedModelDefinition.Path] = new FailedAssetExport(assetModelKey, transform, isReadonly);
						_logger.LogError($"Asset data for asset id: '{exportedAsset.Id}' unavailable.");
					}
					continue;
				}
				// There is no continue here. External-document geometry also goes through the
				// ExportedGeometry branch below and is sent as a model. The use count only decides
				// whether its materials are added.
				if (pathedModelDefinition.Definition.Content is ExportedGeometryFromExternalDocument exportedGeometryFromExternalDocument)
				{
					if (_externalDocumentGeometryUseCounts.TryGetValue(exportedGeometryFromExternalDocument, out var useCount))
					{
						_externalDocumentGeometryUseCounts[exportedGeometryFromExternalDocument] = useCount + 1;
					}
					else
					{
						_externalDocumentGeometryUseCounts[exportedGeometryFromExternalDocument] = 1;
						if (!releasedExternalGeometries.Remove(exportedGeometryFromExternalDocument))
						{
							addedExternalGeometries.Add(exportedGeometryFromExternalDocument);
							foreach (KeyValuePair<ExportId, WorldGraphMaterial> material in exportedGeometryFromExternalDocument.Materials)
							{
								_materials[material.Key] = material.Value;
								addedExternalDocumentMaterials[material.Key] = material.Value;
								_externalDocumentMaterialIds.Add(material.Key);
							}
						}
					}
					_externalDocumentGeometries[pathedModelDefinition.Path] = exportedGeometryFromExternalDocument;
				}
				if (pathedModelDefinition.Definition.Content is ExportedGeometry)
				{
					dmat4 transformationForInstance = GetTransformationForInstance(pathedModelDefinition.Definition, pathedModelDefinition.EvaluatedPath, out var isMirrored);
					// Massings are cached in the massing world state instead of _sentModels.
					if ((FamilyClass)pathedModelDefinition.EvaluatedPath.FamilyClass == FamilyClass.MASSING)
					{
						SentModel sentModel = SendMassing(pathedModelDefinition.Definition, pathedModelDefinition.EvaluatedPath.FrontMaterial, pathedModelDefinition.EvaluatedPath.BackMaterial, (FamilyClass)pathedModelDefinition.EvaluatedPath.FamilyClass, isMirrored, worldApi);
						ModelInstanceParams instanceParams = ToModelInstanceParams(transformationForInstance);
						RendererInstanceId rendererId;
						// While massings are hidden, an instance id is reserved without sending
						// the instance, so the massing state can show it later. Such instances are
						// not stored in _instances.
						if (_rendererNativeMassingWorldState.AreMassingsHidden)
						{
							rendererId = new RendererInstanceId(sentModel.ModelId, sentModel.InstanceIds.GetId());
						}
						else
						{
							SentModelInstance sentModelInstance = SendModelInstance(sentModel, instanceParams, worldApi);
							StoreEntityPathInstance(pathedModelDefinition.Path, sentModelInstance);
							rendererId = sentModelInstance;
						}
						_rendererNativeMassingWorldState.AddInstance(rendererId, instanceParams);
					}
					else
					{
						SentModel sentModel = SendModel(pathedModelDefinition.Definition, pathedModelDefinition.EvaluatedPath.FrontMaterial, pathedModelDefinition.EvaluatedPath.BackMaterial, (FamilyClass)pathedModelDefinition.EvaluatedPath.FamilyClass, isMirrored, worldApi);
						// Null means the geometry produced empty model data, so nothing is placed.
						if (sentModel != null)
						{
							ModelInstanceParams instanceParams = ToModelInstanceParams(transformationForInstance);
							SentModelInstance sentModelInstance = SendModelInstance(sentModel, instanceParams, worldApi);
							StoreEntityPathInstance(pathedModelDefinition.Path, sentModelInstance);
						}
					}
				}
				else
				{
					// Reached for content that is neither a light, sound, RPC, asset nor geometry.
					string problem = ((pathedModelDefinition.Definition.Content == null) ? "content is missing" : $"unexpected content type '{pathedModelDefinition.Definition.Content.GetType()}'");
					_logger.LogWarning($"{pathedModelDefinition.Definition.Id}: {problem}");
				}
			}
			// Materials of geometries added in this diff, which must survive the release below.
			// For example, if released geometry G1 and newly added G2 both use material M, M stays
			// in _materials.
			List<ExportId> remainingExternalDocumentMaterials = addedExternalGeometries.SelectMany((ExportedGeometryFromExternalDocument m) => m.Materials.Keys).ToList();
			foreach (ExportedGeometryFromExternalDocument releasedGeometry in releasedExternalGeometries)
			{
				foreach (KeyValuePair<ExportId, WorldGraphMaterial> material in releasedGeometry.Materials.Where((KeyValuePair<ExportId, WorldGraphMaterial> m) => !remainingExternalDocumentMaterials.Contains(m.Key)))
				{
					_materials.Remove(material.Key);
					_externalDocumentMaterialIds.Remove(material.Key);
				}
			}
			// Sends the external-document materials added in this diff that already have renderer
			// ids.
			foreach (KeyValuePair<ExportId, WorldGraphMaterial> addedMaterial in addedExternalDocumentMaterials)
			{
				ChangeMaterial(worldApi, addedMaterial.Key, addedMaterial.Value);
			}
			foreach (KeyValuePair<EntityPath, int> heldSound in soundHolder)
			{
				worldApi.RemoveSoundSource(heldSound.Value);
				_sounds.Remove(heldSound.Key);
			}
			// Unused models are removed only after all additions, so models reused in this pass
			// already have a nonzero UsageCount.
			RemoveUnusedModels(_sentModels, worldApi);
			RemoveUnusedRpcModels(_sentRpcs, worldApi);
			RemoveUnusedMassingModels(worldApi);
			_rendererAssetWorldState.RemoveUnusedModels();
			_root = root;
		}
	}

	/// <summary>
	/// Clears the path from both asset and massing state whatever kind of instance it held, then
	/// removes it from both maps.
	/// </summary>
	private void RemoveInstanceFromCache(EntityPath path)
	{
		if (_instances.TryGetValue(path, out var sentInstance))
		{
			RendererInstanceId instanceId = sentInstance;
			_rendererAssetWorldState.RemoveAssetInstance(instanceId);
			_rendererNativeMassingWorldState.RemoveInstance(instanceId);
			_entityIdPaths.Remove(instanceId);
		}
		_instances.Remove(path);
	}

	/// <summary>
	/// Loads or downloads every asset and RPC replacement the added models need, grouped by source.
	/// All failures are reported in a single AssetDownloadFailed event.
	/// </summary>
	private void DownloadAssets(PathedModelDefinition[] paths, Dictionary<string, RpcReplacement> rpcReplacements)
	{
		List<Guid> failedAssetIds = new List<Guid>();
		foreach (IGrouping<AssetSourceType, Guid> sourceGroup in from a in paths.Select((PathedModelDefinition x) => x.Definition.Content).OfType<ExportedAsset>()
			group a.Id by a.Source)
		{
			// Local assets, or any source while legacy offline assets are used, go through the
			// package loader. Other sources are downloaded into the renderer-data cache.
			if (sourceGroup.Key == AssetSourceType.Local || _assetLibrarySourceState.UseLegacyOfflineAssets)
			{
				AssetLoadingResult assetLoadingResult = _assetComponentResolver.ResolveAssetPackageLoader((Eltador.Assets.AssetSourceType)sourceGroup.Key).LoadPackages(sourceGroup.ToArray());
				failedAssetIds.AddRange(assetLoadingResult.FailedAssetIds);
				continue;
			}
			// Task.Run runs the async download on the thread pool, so the blocking wait does not
			// depend on the calling thread's synchronization context.
			IAssetRendererDataProvider.AssetDownloadResult assetDownloadResult = Task.Run(async () => await _assetRendererDataProvider.DownloadAssetsToCacheAsync(sourceGroup)).GetAwaiter().GetResult();
			failedAssetIds.AddRange(assetDownloadResult.Failed);
		}
		// RPC replacements are only downloaded when offline assets are off.
		if (!_settingsDataProvider.CurrentSettingsData.GetValue<UseOfflineAssets, bool>())
		{
			Guid[] rpcAssets = (from r in rpcReplacements.Values.Select((RpcReplacement r) => r.Identifier)
				where r != Guid.Empty
				select r).ToArray();
			if (rpcAssets.Any())
			{
				var (_, failedRpcIds) = Task.Run(async () => await _rpcReplacementProvider.DownloadRpcReplacementsToCacheAsync(rpcAssets)).GetAwaiter().GetResult();
				failedAssetIds.AddRange(failedRpcIds);
			}
		}
		if (failedAssetIds.Any())
		{
			this.AssetDownloadFailed?.Invoke(this, new AssetDownloadFailedEventArgs
			{
				AssetIds = failedAssetIds.ToArray()
			});
		}
	}

	/// <summary>
	/// Tells the asset world state about each unused replacement model before the shared removal
	/// deletes it from the dictionary.
	/// </summary>
	private void RemoveUnusedRpcModels<T>(Dictionary<T, SentModel> sentModels, IEltadorWorldApi worldApi)
	{
		foreach (KeyValuePair<T, SentModel> unusedModelPair in GetUnusedModelPairs(sentModels))
		{
			_rendererAssetWorldState.RemoveRpcReplacementModel(unusedModelPair.Value.ModelId);
		}
		RemoveUnusedModels(sentModels, worldApi);
	}

	private void RemoveUnusedMassingModels(IEltadorWorldApi worldApi)
	{
		foreach (int unusedModelId in _rendererNativeMassingWorldState.GetUnusedModelIds())
		{
			worldApi.RemoveModel(unusedModelId);
		}
		_rendererNativeMassingWorldState.RemoveUnusedModels();
	}

	/// <summary>
	/// GetUnusedModelPairs returns a list snapshot, so removing from the dictionary inside the loop
	/// is allowed.
	/// </summary>
	private void RemoveUnusedModels<T>(Dictionary<T, SentModel> sentModels, IEltadorWorldApi worldApi)
	{
		foreach (KeyValuePair<T, SentModel> unusedModelPair in GetUnusedModelPairs(sentModels))
		{
			int modelId = unusedModelPair.Value.ModelId;
			worldApi.RemoveModel(modelId);
			RemoveModelMaterials(modelId, worldApi);
			sentModels.Remove(unusedModelPair.Key);
		}
	}

	private void RemoveModelMaterials(int modelId, IEltadorWorldApi worldApi)
	{
		if (_assetMaterials.TryGetValue(modelId, out var materialIds))
		{
			foreach (int materialId in materialIds)
			{
				worldApi.RemoveMaterial(materialId);
			}
			_assetMaterials.Remove(modelId);
		}
	}

	/// <summary>
	/// Selects models with zero uses. A null value gives a null UsageCount, which never equals
	/// zero, so such entries are never selected.
	/// </summary>
	private List<KeyValuePair<T, SentModel>> GetUnusedModelPairs<T>(Dictionary<T, SentModel> sentModels)
	{
		return (from x in sentModels
			where x.Value?.UsageCount == 0
			select x).ToList();
	}

	/// <summary>
	/// Builds the renderer light parameters. The position comes from the path transform's
	/// translation column. The default is a white spherical point light with the exported
	/// intensity, and the shape and distribution are then set per light type.
	/// </summary>
	private LightParams AdjustLight(ExportedLight light, EvaluatedEntityPath path)
	{
		GlmSharp.vec4 vec = (GlmSharp.vec4)path.Transform.Column3;
		LightParams result = new LightParams
		{
			x = vec.x,
			y = vec.y,
			z = vec.z,
			red = 1f,
			green = 1f,
			blue = 1f,
			alpha = 1f,
			lightShape = LightShape.POINT,
			lightDistribution = LightDistribution.SPHERICAL,
			lightIntensity = (float)light.Intensity
		};
		// The fixed matrix maps the light's local X onto the path's Z and local Z onto negative X.
		// The columns are normalised so that scale in the path transform does not reach the
		// rotation. Each axis is stored as three consecutive floats, X axis first.
		dmat4 lightTransform = path.Transform * new dmat4(dvec3.UnitZ, dvec3.UnitY, -dvec3.UnitX);
		vec3 axisX = (vec3)lightTransform.Column0.xyz.Normalized;
		vec3 axisY = (vec3)lightTransform.Column1.xyz.Normalized;
		vec3 axisZ = (vec3)lightTransform.Column2.xyz.Normalized;
		result.rotation = new float[9] { axisX.x, axisX.y, axisX.z, axisY.x, axisY.y, axisY.z, axisZ.x, axisZ.y, axisZ.z };
		if (light is ExportedPointLight exportedPointLight)
		{
			result.lightShape = LightShape.POINT;
			result.lightDistribution = LightDistribution.SPHERICAL;
			// The renderer takes a diameter, so a radius of 0.05 is sent as 0.1.
			result.shapeParam1 = (float)exportedPointLight.LightSourceRadius * 2f;
		}
		else if (light is ExportedSpotLight exportedSpotLight)
		{
			result.lightShape = LightShape.POINT;
			result.lightDistribution = LightDistribution.SPOT;
			result.beamAngle = (float)exportedSpotLight.BeamAngle;
		}
		else if (light is ExportedIesLight exportedIesLight)
		{
			result.lightShape = LightShape.POINT;
			result.lightDistribution = LightDistribution.SPHERICAL;
			result.lightProfilePath = _iesLightCache.WriteIesProfileToTemp(exportedIesLight.IesFileContent, exportedIesLight.IesFile);
		}
		else if (light is ExportedLinearLight exportedLinearLight)
		{
			result.lightShape = LightShape.LINE;
			result.lightDistribution = LightDistribution.SPHERICAL;
			result.shapeParam1 = (float)exportedLinearLight.Length;
		}
		else if (light is ExportedRectangularLight exportedRectangularLight)
		{
			result.lightShape = LightShape.RECT;
			result.lightDistribution = LightDistribution.HEMISPHERICAL;
			result.shapeParam1 = (float)exportedRectangularLight.Length;
			result.shapeParam2 = (float)exportedRectangularLight.Width;
		}
		else if (light is ExportedDiskLight exportedDiskLight)
		{
			result.lightShape = LightShape.CIRCLE;
			result.lightDistribution = LightDistribution.HEMISPHERICAL;
			result.shapeParam1 = (float)exportedDiskLight.LightSourceRadius * 2f;
		}
		else if (light is ExportedComplexLight exportedComplexLight)
		{
			result.lightShape = (LightShape)exportedComplexLight.LightShape;
			result.lightDistribution = (LightDistribution)exportedComplexLight.LightDistribution;
			result.beamAngle = exportedComplexLight.BeamAngle;
			result.shapeParam1 = exportedComplexLight.ShapeParam1;
			result.shapeParam2 = exportedComplexLight.ShapeParam2;
			if (exportedComplexLight.IesFileContent != null)
			{
				result.lightProfilePath = _iesLightCache.WriteIesProfileToTemp(exportedComplexLight.IesFileContent, exportedComplexLight.IesFile);
			}
		}
		// An explicit light colour wins. Otherwise the front material's diffuse colour is used, if
		// that material is known. If neither applies, the light stays white.
		if (light.Color.HasValue)
		{
			result.red = (float)light.Color.Value.r;
			result.green = (float)light.Color.Value.g;
			result.blue = (float)light.Color.Value.b;
		}
		else if (path.FrontMaterial.HasValue)
		{
			if (_materials.TryGetValue(path.FrontMaterial, out var frontMaterial))
			{
				dvec3 diffuseColor = GetDiffuseColor(frontMaterial.MainMaterial);
				result.red = (float)diffuseColor.r;
				result.green = (float)diffuseColor.g;
				result.blue = (float)diffuseColor.b;
			}
		}
		return result;
	}

	/// <summary>
	/// Position comes from the translation column. Volume is cast to an unsigned integer, and the
	/// distances are passed through SanitizeSound.
	/// </summary>
	private SoundSourceParams AdjustSound(ExportedSound sound, EvaluatedEntityPath path)
	{
		vec4 vec = (vec4)path.Transform.Column3;
		SoundSourceParams soundParams = default(SoundSourceParams);
		soundParams.SetToDefault();
		soundParams.file = sound.SoundFile;
		soundParams.maxVol = (uint)sound.Volume;
		soundParams.minDist = (float)sound.DistanceAtFullVolume;
		soundParams.maxDist = (float)sound.DistanceAtZeroVolume;
		soundParams.x = vec.x;
		soundParams.y = vec.y;
		soundParams.z = vec.z;
		SanitizeSound(ref soundParams);
		return soundParams;
	}

	private void SanitizeSound(ref SoundSourceParams sound)
	{
		// Keeps the full-volume distance no greater than the zero-volume distance. For example, 10
		// and 5 become 5 and 5.
		if (sound.minDist > sound.maxDist)
		{
			sound.minDist = sound.maxDist;
		}
	}

	/// <summary>
	/// Returns the cached model for the configuration, which can be a cached null for empty
	/// geometry. New data is only sent to the renderer when it is not empty.
	/// </summary>
	private SentModel SendModel(ExportedModelDefinition definition, ExportId frontMaterial, ExportId backMaterial, FamilyClass familyClass, bool isMirrored, IEltadorWorldApi worldApi)
	{
		ConfiguredModelDefinition key = new ConfiguredModelDefinition(definition, frontMaterial, backMaterial, familyClass, isMirrored);
		if (_sentModels.TryGetValue(key, out var existingModel))
		{
			return existingModel;
		}
		ModelData data = CreateModelData(definition, frontMaterial, backMaterial, familyClass, isMirrored);
		int id = _eltadorViewIdManager.ModelIds.GetId();
		if (ModelDataIsEmpty(data))
		{
			_sentModels[key] = null;
			return null;
		}
		worldApi.CreateModelFromGeometry(id, data);
		SentModel sentModel = (_sentModels[key] = new SentModel
		{
			ModelId = id
		});
		return sentModel;
	}

	/// <summary>
	/// One renderer model per ExportedRpc. It is registered as a remote asset model carrying the
	/// replacement's identifier, so source-change handling can find it.
	/// </summary>
	private SentModel SendRpc(ExportedRpc rpc, RpcReplacement replacement, IEltadorWorldApi worldApi, string gltfPath)
	{
		if (_sentRpcs.TryGetValue(rpc, out var existingRpcModel))
		{
			return existingRpcModel;
		}
		bool fitAabb = false;
		FamilyClass familyClass = FamilyClass.UNDEFINED;
		// The replacement's fit-to-bounding-box flag applies unless the RPC asks to ignore it.
		if (!rpc.IgnoreFitAabb)
		{
			fitAabb = replacement.FitAabb;
		}
		if (_rpcParser.IsFoliage(rpc.Guid))
		{
			familyClass = FamilyClass.RPC_FOLIAGE;
		}
		RpcData data = new RpcData
		{
			FamilyClass = familyClass,
			Guid = rpc.Guid,
			FitAabb = fitAabb,
			HeightInFeet = rpc.HeightInFeet,
			ReplacedContentFilename = gltfPath,
			BbSize = rpc.BbSize
		};
		int id = _eltadorViewIdManager.ModelIds.GetId();
		worldApi.CreateModelFromRpcData(id, data);
		SentAssetModel sentAssetModel = new SentAssetModel
		{
			ModelId = id,
			VariantId = replacement.Identifier,
			Source = AssetSourceType.Remote
		};
		_sentRpcs[rpc] = sentAssetModel;
		_rendererAssetWorldState.AddRpcReplacementModel(sentAssetModel);
		return sentAssetModel;
	}

	/// <summary>
	/// Any exception from lookup or loading is logged and turned into null, which callers record as
	/// a failed export.
	/// </summary>
	private SentAssetModel SendAssetOrGetExisting(AssetModelKey key, IEltadorWorldApi worldApi, string assetRendererDataFile)
	{
		try
		{
			if (_rendererAssetWorldState.TryGetModel(key, out var model))
			{
				return model;
			}
			return SendAsset(key, worldApi, assetRendererDataFile);
		}
		catch (Exception exception)
		{
			_logger.LogException(exception, $"Error while sending {key.Source} asset {key.VariantId} to the renderer. Customisations: {key.ParametricOptions}", LogLevel.Error);
			return null;
		}
	}

	/// <summary>
	/// Loads an asset package and sends its model. A null data path means the file is not
	/// available, and null is returned. On reload, materials the asset already had are removed from
	/// the renderer and the loader's cache, so they are rebuilt and sent fresh.
	/// </summary>
	private SentAssetModel SendAsset(AssetModelKey key, IEltadorWorldApi worldApi, string assetRendererDataFile, bool reload = false)
	{
		if (assetRendererDataFile == null)
		{
			return null;
		}
		int modelId = _eltadorViewIdManager.ModelIds.GetId();
		// Falls back to the variant id when the provider finds no separate asset id.
		Guid id = _assetRendererDataProvider.FindAssetId(key) ?? key.VariantId;
		AssetPackage assetPackage = _assetLoader.LoadAssetPackage(assetRendererDataFile, key.VariantId, id);
		List<int> materials = new List<int>();
		(AssetModelData, AssetLoader.NewMaterial[]) tuple = _assetLoader.CreateModelData(key, assetPackage, delegate(Guid assetId, AssetSourceType source, string filename, IMaterialCustomizationData customizationData)
		{
			ExportId exportId = new ExportId(new AssetMaterialId
			{
				AssetId = assetId,
				Source = source,
				Name = filename,
				CustomizationData = customizationData
			});
			bool hasId = _materialCollection.HasId(exportId, out var eltadorId);
			if (reload)
			{
				RemoveMaterial(worldApi, exportId);
				_assetLoader.UncacheMaterial(assetId, source, filename);
				hasId = false;
			}
			if (hasId)
			{
				materials.Add(eltadorId);
			}
			else
			{
				eltadorId = _materialCollection.GetId(exportId);
			}
			return (eltadorId, hasId);
		});
		var (extendedModelData, newMaterials) = tuple;
		foreach (AssetLoader.NewMaterial newMaterial in newMaterials)
		{
			ExportId materialId = new ExportId(new AssetMaterialId
			{
				AssetId = assetPackage.Id,
				Source = key.Source,
				Name = newMaterial.Filename,
				CustomizationData = newMaterial.CustomizationData
			});
			WorldGraphMaterial worldGraphMaterial = (_materials[materialId] = new WorldGraphMaterial
			{
				MainMaterial = newMaterial.Material
			});
			EltadorResult eltadorResult = SendMaterial(worldApi, worldGraphMaterial, newMaterial.Id);
			if (eltadorResult != EltadorResult.SUCCESS)
			{
				_logger.LogError($"Unable to send asset material {newMaterial.Filename} to renderer: {eltadorResult}.");
			}
			materials.Add(newMaterial.Id);
		}
		// Records every material id this model uses, so RemoveModelMaterials can delete them
		// together with the model.
		_assetMaterials[modelId] = materials.ToArray();
		EltadorResult createModelResult = worldApi.CreateModelFromGeometryExtended(modelId, extendedModelData);
		if (createModelResult != EltadorResult.SUCCESS)
		{
			_logger.LogError($"Unable to send asset {assetRendererDataFile} to renderer: {createModelResult}.");
			return null;
		}
		SentAssetModel sentAssetModel = new SentAssetModel
		{
			ModelId = modelId,
			Customizations = key.ParametricOptions,
			VariantId = key.VariantId,
			Source = key.Source
		};
		_rendererAssetWorldState.AddModel(sentAssetModel);
		return sentAssetModel;
	}

	/// <summary>
	/// Returns the massing model cached for the configuration, or creates one. Unlike SendModel
	/// there is no empty-data check, so a model is always created for a new configuration.
	/// </summary>
	private SentModel SendMassing(ExportedModelDefinition definition, ExportId frontMaterial, ExportId backMaterial, FamilyClass familyClass, bool isMirrored, IEltadorWorldApi worldApi)
	{
		ConfiguredModelDefinition key = new ConfiguredModelDefinition(definition, frontMaterial, backMaterial, familyClass, isMirrored);
		if (_rendererNativeMassingWorldState.TryGetModel(key, out var model))
		{
			return model;
		}
		ModelData data = CreateModelData(definition, frontMaterial, backMaterial, familyClass, isMirrored);
		int id = _eltadorViewIdManager.ModelIds.GetId();
		worldApi.CreateModelFromGeometry(id, data);
		SentModel sentModel = new SentModel
		{
			ModelId = id
		};
		_rendererNativeMassingWorldState.AddModel(key, sentModel);
		return sentModel;
	}

	/// <summary>
	/// A mirrored model is baked with an X flip. GetTransformationForInstance multiplies the
	/// instance transform by the same flip, so the result is T·S·S = T and the rendered shape
	/// matches the original.
	/// </summary>
	private ModelData CreateModelData(ExportedModelDefinition definition, ExportId frontMaterial, ExportId backMaterial, FamilyClass familyClass, bool isMirrored)
	{
		ModelData modelData = CreateColoredModelData(definition, frontMaterial, backMaterial);
		modelData.FamilyClass = familyClass;
		if (isMirrored)
		{
			modelData = CreateFlippedModel(modelData);
		}
		return modelData;
	}

	private SentModelInstance SendModelInstance(SentModel model, ModelInstanceParams instanceParams, IEltadorWorldApi api)
	{
		// Callers check for null before placing an instance, so this exception is never the normal
		// path.
		if (model == null)
		{
			throw new ArgumentNullException("model", "Invalid model data");
		}
		int id = model.InstanceIds.GetId();
		api.AddModelInstance(model.ModelId, id, ref instanceParams);
		// Each placed instance adds one use; removals take it away again, and models at zero uses
		// are removed at the end of SendGeometry.
		model.UsageCount++;
		return new SentModelInstance
		{
			InstanceId = id,
			Model = model
		};
	}

	/// <summary>
	/// A mirroring transform is made non-mirroring by appending an X flip, and isMirrored tells
	/// CreateModelData to bake the same flip into the geometry.
	/// </summary>
	private dmat4 GetTransformationForInstance(ExportedModelDefinition definition, EvaluatedEntityPath path, out bool isMirrored)
	{
		dmat4 transform = path.Transform;
		isMirrored = transform.IsMirrored();
		if (isMirrored)
		{
			transform *= dmat4.Scale(-1.0, 1.0, 1.0);
		}
		if (definition.Content is ExportedGeometry { BillboardConfiguration: not BillboardConfiguration.NoBillboard })
		{
			transform = GetBillboardTransformation(transform);
		}
		return transform;
	}

	private dmat4 GetBillboardTransformation(dmat4 transformation)
	{
		return transformation;
	}

	/// <summary>
	/// Billboard geometry is flattened together with its visible sub-instances into one model and
	/// flagged as a billboard. Other geometry uses only its own valid faces. External-document
	/// geometry is given its own family class, which CreateModelData then overwrites with the
	/// path's family class.
	/// </summary>
	private ModelData CreateColoredModelData(ExportedModelDefinition definition, ExportId frontMaterial, ExportId backMaterial)
	{
		ExportedGeometry exportedGeometry = (ExportedGeometry)definition.Content;
		if (exportedGeometry.BillboardConfiguration != BillboardConfiguration.NoBillboard)
		{
			ModelData modelData = CreateFlattenedModelData(definition, frontMaterial, backMaterial);
			modelData.BillboardFlags = BillboardType.BILLBOARD;
			return modelData;
		}
		ModelData facesModelData = new ModelData();
		foreach (ExportedFace face in exportedGeometry.Faces.Where(FaceIsValid))
		{
			facesModelData.Add(ToModelData(face, frontMaterial, backMaterial, _materialCollection));
		}
		if (exportedGeometry is ExportedGeometryFromExternalDocument)
		{
			facesModelData.FamilyClass = FamilyClass.EXTERNAL_MODEL;
		}
		return facesModelData;
	}

	/// <summary>
	/// Recursively merges the definition's faces with those of its visible sub-instances that are
	/// geometry, each placed by its own transformation. A sub-instance that uses its parent
	/// material inherits the material passed down.
	/// </summary>
	private ModelData CreateFlattenedModelData(ExportedModelDefinition definition, ExportId frontMaterial, ExportId backMaterial)
	{
		ExportedGeometry exportedGeometry = (ExportedGeometry)definition.Content;
		ModelData modelData = new ModelData();
		foreach (ExportedFace face in exportedGeometry.Faces.Where(FaceIsValid))
		{
			modelData.Add(ToModelData(face, frontMaterial, backMaterial, _materialCollection));
		}
		IEnumerable<ExportedModelInstance> visibleSubInstances = definition.SubInstances.Where((ExportedModelInstance instance) => instance.IsVisible && instance.IsLayerVisible && instance.Definition.Content is ExportedGeometry);
		foreach (ExportedModelInstance subInstance in visibleSubInstances)
		{
			ExportId subInstanceFrontMaterial = ((subInstance.FrontMaterial == ExportId.UseParentMaterial) ? frontMaterial : subInstance.FrontMaterial);
			ExportId subInstanceBackMaterial = ((subInstance.BackMaterial == ExportId.UseParentMaterial) ? backMaterial : subInstance.BackMaterial);
			ModelData data = CreateFlattenedModelData(subInstance.Definition, subInstanceFrontMaterial, subInstanceBackMaterial);
			modelData.Add(data, subInstance.Transformation.ToFloatMat4());
		}
		return modelData;
	}

	/// <summary>
	/// Converts one face into model data. Missing normals are generated first. Faces that use their
	/// parent material take the instance's front or back material id. Every decal spans the face's
	/// whole index range.
	/// </summary>
	private ModelData ToModelData(ExportedFace face, ExportId frontMaterialId, ExportId backMaterialId, IEltadorMaterialCollection materialCollection)
	{
		ModelData modelData = new ModelData();
		if (face.Normals == null)
		{
			face = _smoothedMeshGenerator.GenerateSmoothMesh(face);
		}
		ExportId frontMaterial = ((face.MaterialFront == ExportId.UseParentMaterial) ? frontMaterialId : face.MaterialFront);
		ExportId backMaterial = ((face.MaterialBack == ExportId.UseParentMaterial) ? backMaterialId : face.MaterialBack);
		IndexCollector indexCollector = new IndexCollector(materialCollection.GetId(frontMaterial), materialCollection.GetId(backMaterial));
		modelData.IndexCollectors.Add(indexCollector);
		modelData.Vertices.AddRange(face.Points);
		if (face.Normals != null)
		{
			modelData.Normals.AddRange(face.Normals);
		}
		indexCollector.Indices.AddRange(face.TriangleIndices);
		modelData.NumIndices = indexCollector.Indices.Count;
		modelData.BacksideUvs = face.UvsBack?.ToList();
		modelData.Uvs = face.UvsFront?.ToList();
		if (face.Decals != null)
		{
			foreach (ExportedDecal decal in face.Decals)
			{
				modelData.Decals.Add(new DecalData
				{
					MaterialId = materialCollection.GetId(decal.Material),
					IndexStart = 0,
					NumIndices = face.TriangleIndices.Length,
					TopLeftUv = decal.Position.TopLeftUv,
					TopRightUv = decal.Position.TopRightUv,
					BottomLeftUv = decal.Position.BottomLeftUv,
					BottomRightUv = decal.Position.BottomRightUv
				});
			}
		}
		return modelData;
	}

	private ModelData CreateFlippedModel(ModelData data)
	{
		ModelData modelData = new ModelData();
		// Copies the data under a negative X scale, which mirrors every vertex.
		modelData.Add(data, mat4.Scale(-1f, 1f, 1f));
		return modelData;
	}

	private static bool FaceIsValid(ExportedFace face)
	{
		// Hidden faces, faces on hidden layers and faces without triangle indices are skipped.
		return face.IsVisible && face.IsLayerVisible && face.TriangleIndices.Any();
	}

	/// <summary>
	/// Counts as empty only with no UV sets, no billboard flag, zero decals, index collectors,
	/// normals, vertices and indices, and an UNDEFINED family class. Because CreateModelData always
	/// sets the family class, any other class never counts as empty.
	/// </summary>
	private static bool ModelDataIsEmpty(ModelData data)
	{
		if (data.BacksideUvs == null && data.BillboardFlags == BillboardType.None)
		{
			if (new int[5] { data.Decals.Count, data.IndexCollectors.Count, data.Normals.Count, data.Vertices.Count, data.NumIndices }.All((int x) => x == 0) && data.FamilyClass == FamilyClass.UNDEFINED)
			{
				return data.Uvs == null;
			}
		}
		return false;
	}

	private static ModelInstanceParams ToModelInstanceParams(dmat4 transformation)
	{
		return ModelInstanceParams.FromMatrix(NormalizeTransformation(transformation).ToFloatMat4());
	}

	/// <summary>
	/// Scales the matrix so that its homogeneous corner becomes 1. For example, a value of 2 halves
	/// every element.
	/// </summary>
	private static dmat4 NormalizeTransformation(dmat4 t)
	{
		if (!t.m33.Equals(1.0))
		{
			t /= t.m33;
		}
		return t;
	}

	private void StoreEntityPathInstance(EntityPath path, SentModelInstance sentModelInstance)
	{
		_instances[path] = sentModelInstance;
		_entityIdPaths[sentModelInstance] = path;
	}

	private void RemoveEntityPathInstance(EntityPath path, SentModelInstance sentModelInstance)
	{
		_instances.Remove(path);
		_entityIdPaths.Remove(sentModelInstance);
	}

	/// <summary>
	/// Local assets, or any source while legacy offline assets are used, resolve to a library file
	/// path, which SendAsset treats as unavailable when it is null. All other sources use the
	/// cached renderer-data path.
	/// </summary>
	private string ToAssetRendererDataPath(AssetModelKey key)
	{
		AssetSourceType source = key.Source;
		if (source == AssetSourceType.Local || _assetLibrarySourceState.UseLegacyOfflineAssets)
		{
			_assetComponentResolver.ResolveAssetFileProvider((Eltador.Assets.AssetSourceType)source).TryGetFilePath(key.VariantId, out string filePath);
			return filePath;
		}
		return _assetRendererDataProvider.GetPathToCachedAssetRendererData(key);
	}
}
