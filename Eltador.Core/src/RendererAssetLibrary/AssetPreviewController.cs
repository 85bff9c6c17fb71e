/*
 * Temporarily swaps scene entities (asset geometry instances or placeholders) in the renderer for
 * preview instances built from the same asset variant with different parametric options, and later
 * restores or clears them. ActivateAssetPreview resolves a target model key and transform per
 * entity, fetches asset data per source, sends any missing models, and replaces each instance in
 * chunks of 25. It records what was replaced in a queue used by the bulk deactivation methods.
 * ActivateAssetCustomisationPreviews builds on it and also tracks each preview by its new renderer
 * ID, so DeactivateAssetCustomisationPreview can undo one preview at a time. A world API scope
 * must be obtainable for every call that touches the renderer.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Eltador.Assets;
using Eltador.AssetsModernApi;
using Eltador.Cad.Assets;
using Eltador.ExtensionMethods;
using Eltador.FileFormats.AssetFormat.Serialization;
using Eltador.Renderer;
using Eltador.RendererApi;
using Eltador.WorldTransfer;
using GlmSharp;

namespace Eltador.RendererAssetLibrary;

public class AssetPreviewController
{
	/// <summary>
	/// Records the geometry instance that a preview replaced, so
	/// DeactivateAssetCustomisationPreview can resend it with its original instance ID and
	/// transform.
	/// </summary>
	private struct OriginalAssetModelInstance
	{
		public SentModelInstance Instance { get; init; }

		public SentAssetModel Model { get; init; }

		public dmat4 Transform { get; init; }
	}

	/// <summary>
	/// Records a removed placeholder instance, so it can be re-added with the same ID, model and
	/// transform when the preview ends.
	/// </summary>
	private struct PlaceholderInstanceData
	{
		public uint InstanceId { get; init; }

		public PlaceholderModel Model { get; init; }

		public PlaceholderTransformation Transform { get; init; }
	}

	/// <summary>
	/// Batch size used both when sending and when removing previews, so 60 entries are processed as
	/// chunks of 25, 25 and 10.
	/// </summary>
	private const int AssetPreviewChunkSize = 25;

	private readonly IEltadorInstance _instance;

	private readonly IAssetLibrarySourceState _assetLibrarySourceState;

	private readonly IAssetRendererDataProvider _assetRendererDataProvider;

	private readonly IAssetPackageLoader _legacyAssetLoader;

	private readonly IAssetFileProvider _legacyAssetFileProvider;

	private readonly IRendererAssetWorldState _rendererAssetWorldState;

	private readonly EltadorViewIdManager _eltadorViewIdManager;

	private readonly AssetLoader _rendererAssetLoader;

	private readonly IEltadorMaterialCollection _materialCollection;

	private readonly ILogger _logger;

	/// <summary>
	/// Stays true until DeactivateAssetPreview or ClearPreviewedAssets drains the queue, even after
	/// individual customisation previews were deactivated.
	/// </summary>
	public bool IsPreviewActive => _previewedAssets.Any();

	/// <summary>
	/// Each entry pairs a preview's renderer ID with the PlaceholderInstanceData or
	/// OriginalAssetModelInstance it replaced, in the order the previews were sent.
	/// </summary>
	private readonly ConcurrentQueue<(RendererInstanceId, object)> _previewedAssets = new ConcurrentQueue<(RendererInstanceId, object)>();

	private readonly Dictionary<object, int> _previewMaterials = new Dictionary<object, int>();

	/// <summary>
	/// Keyed by the preview instance's own renderer ID; the value holds the sent preview and the
	/// record of the instance it replaced.
	/// </summary>
	private readonly Dictionary<RendererInstanceId, (SentModelInstance, object)> _customisationPreviews = new Dictionary<RendererInstanceId, (SentModelInstance, object)>();

	public AssetPreviewController(IEltadorInstance instance, IAssetLibrarySourceState assetLibrarySourceState, IAssetRendererDataProvider assetRendererDataProvider, IAssetComponentResolver assetComponentResolver, IRendererAssetWorldState rendererAssetWorldState, EltadorViewIdManager eltadorViewIdManager, AssetLoader rendererAssetLoader, IEltadorMaterialCollection materialCollection, ILogger logger)
	{
		_instance = instance;
		_assetLibrarySourceState = assetLibrarySourceState;
		_assetRendererDataProvider = assetRendererDataProvider;
		// The legacy loader and file provider are resolved once for the local source and are later
		// used for local assets and for every source when legacy offline assets are enabled.
		_legacyAssetLoader = assetComponentResolver.ResolveAssetPackageLoader(Eltador.Assets.AssetSourceType.LOCAL);
		_legacyAssetFileProvider = assetComponentResolver.ResolveAssetFileProvider(Eltador.Assets.AssetSourceType.LOCAL);
		_rendererAssetWorldState = rendererAssetWorldState;
		_eltadorViewIdManager = eltadorViewIdManager;
		_rendererAssetLoader = rendererAssetLoader;
		_materialCollection = materialCollection;
		_logger = logger;
	}

	public IEnumerable<SentModelInstance> ActivateAssetCustomisationPreviews(IEnumerable<RendererInstanceId> instances, IEnumerable<string> customisations, CancellationToken cancellationToken = default(CancellationToken))
	{
		// No download feedback callbacks are passed and the world is not updated per chunk. The
		// results list is aligned with the input order, which the Zip below depends on.
		IEnumerable<(SentModelInstance, object)> indexTuples = ActivateAssetPreview(instances.Zip(customisations), default((Action, Action)), false, cancellationToken);
		foreach (var (instanceId, preview) in instances.Zip(indexTuples))
		{
			var (sentInstance, oldInstance) = preview;
			// Both values are null when the requested options equal the current ones, so that
			// entity keeps its original instance.
			if (sentInstance == null && oldInstance == null)
			{
				continue;
			}
			dmat4 instanceTransformation;
			if (instanceId.Type == SceneEntityType.PLACEHOLDER)
			{
				// The placeholder model is pinned here and unpinned by
				// DeactivateAssetCustomisationPreview once no other customisation preview still
				// uses it.
				_rendererAssetWorldState.TryGetPlaceholderTransform(instanceId, out instanceTransformation);
				if (_rendererAssetWorldState.TryGetPlaceholderModel(instanceId, out var model))
				{
					model.Pin();
				}
			}
			else
			{
				_rendererAssetWorldState.TryGetAssetInstance(instanceId, out var assetInstance);
				// The geometry's world state entry is still present, because ActivateAssetPreview
				// removes the original only from the renderer, so its transform can be read here.
				instanceTransformation = assetInstance.Item2;
			}
			_rendererAssetWorldState.AddAssetInstance(preview.Item1, instanceTransformation, false);
			_customisationPreviews[(RendererInstanceId)preview.Item1] = preview;
		}
		// The returned array has one element per input entity, with null where nothing was
		// previewed.
		return indexTuples.Select(((SentModelInstance, object) r) => r.Item1).ToArray();
	}

	public RendererInstanceId? DeactivateAssetCustomisationPreview(RendererInstanceId asset)
	{
		if (!_customisationPreviews.TryGetValue(asset, out (SentModelInstance, object) preview))
		{
			return null;
		}
		var (sentInstance, oldInstance) = preview;
		using IEltadorApiScope eltadorApiScope = _instance.BeginApiScope();
		if (!eltadorApiScope.TryGetWorldApi(out var worldApi))
		{
			throw new EltadorNotStartedException();
		}
		// The usage count is the number of sent instances of the model. For example, a model
		// shared by two previews drops to 1 on the first call and is removed from the world state
		// on the second.
		_rendererAssetWorldState.RemoveAssetInstance(asset);
		worldApi.RemoveModelInstance((int)asset.ModelId, (int)asset.InstanceId);
		sentInstance.Model.UsageCount--;
		if (sentInstance.Model.UsageCount == 0)
		{
			_rendererAssetWorldState.RemoveModel((AssetModelKey)(SentAssetModel)sentInstance.Model);
		}
		RendererInstanceId? result;
		if (oldInstance is PlaceholderInstanceData placeholderInstanceData)
		{
			_rendererAssetWorldState.AddPlaceholderInstance(placeholderInstanceData.Model, placeholderInstanceData.InstanceId, placeholderInstanceData.Transform, PlaceholderModelType.Selectable);
			// The current entry is still in _customisationPreviews at this point. It is removed
			// only at the end, so the check skips it.
			if (!_customisationPreviews.Where((KeyValuePair<RendererInstanceId, (SentModelInstance, object)> kv) => !kv.Key.Equals(asset)).Select(kv => kv.Value.Item2).OfType<PlaceholderInstanceData>()
				.Any((PlaceholderInstanceData p) => p.Model == placeholderInstanceData.Model))
			{
				placeholderInstanceData.Model.Unpin();
			}
			// The restored placeholder's ID is returned, so the caller can refer to it again.
			result = new RendererInstanceId(placeholderInstanceData.Model.Id, placeholderInstanceData.InstanceId, SceneEntityType.PLACEHOLDER);
		}
		else if (oldInstance is OriginalAssetModelInstance originalAssetModelInstance)
		{
			// Passing the original instance ID makes the restored instance keep the same renderer
			// ID it had before the preview; SendModelInstance also increments the original model's
			// usage count.
			SentModelInstance sentModelInstance = SendModelInstance(originalAssetModelInstance.Model, originalAssetModelInstance.Transform, worldApi, originalAssetModelInstance.Instance.InstanceId);
			// The original model is registered in the world state again before its instance is
			// added.
			_rendererAssetWorldState.AddModel(originalAssetModelInstance.Model);
			_rendererAssetWorldState.AddAssetInstance(sentModelInstance, originalAssetModelInstance.Transform, false);
			result = (RendererInstanceId)sentModelInstance;
		}
		else
		{
			throw new InvalidOperationException();
		}
		_customisationPreviews.Remove(asset);
		return result;
	}

	public bool IsCustomizationPreview(RendererInstanceId instanceId)
	{
		return _customisationPreviews.Keys.Contains(instanceId);
	}

	public IEnumerable<(SentModelInstance, object)> ActivateAssetPreview(IEnumerable<(RendererInstanceId, string)> instances, (Action, Action) assetDataDownloadFeedbackHandling, bool updateWorldForEachChunk, CancellationToken cancellationToken = default(CancellationToken))
	{
		// Cancellation is checked before an API scope is opened and again for each entry while
		// sending.
		cancellationToken.ThrowIfCancellationRequested();
		using IEltadorApiScope eltadorApiScope = _instance.BeginApiScope();
		if (!eltadorApiScope.TryGetWorldApi(out var worldApi))
		{
			throw new EltadorNotStartedException();
		}
		(RendererInstanceId, AssetModelKey, dmat4)[] previewInformation = instances.Select(((RendererInstanceId, string) t) =>
		{
			switch (t.Item1.Type)
			{
				case SceneEntityType.GEOMETRY:
				{
					if (!_rendererAssetWorldState.TryGetAssetInstance(t.Item1, out (SentModelInstance, dmat4) assetInstance))
					{
						throw new KeyNotFoundException("Could not get asset instance from the given geometry ID.");
					}
					AssetModelKey currentKey = (AssetModelKey)(SentAssetModel)assetInstance.Item1.Model;
					// Null and empty options count as equal, so a current null and a requested ""
					// yield the default tuple and later a (null, null) result.
					if ((currentKey.ParametricOptions ?? string.Empty) == (t.Item2 ?? string.Empty))
					{
						return default((RendererInstanceId, AssetModelKey, dmat4));
					}
					// The new key keeps the variant and source and swaps only the parametric
					// options; the transform is the instance's current one.
					return (t.Item1, new AssetModelKey(currentKey.VariantId, currentKey.Source, t.Item2), assetInstance.Item2);
				}
				case SceneEntityType.PLACEHOLDER:
				{
					_rendererAssetWorldState.TryGetPlaceholderModel(t.Item1, out var placeholderModel);
					AssetModelKey placeholderKey = _rendererAssetWorldState.GetAssetKeyForPlaceholder(placeholderModel.Id);
					// Placeholders have no unchanged-options check, so each one gets a preview
					// even when the options match.
					AssetModelKey previewKey = new AssetModelKey(placeholderKey.VariantId, placeholderKey.Source, t.Item2);
					_rendererAssetWorldState.TryGetPlaceholderTransform(t.Item1, out var placeholderTransform);
					return (t.Item1, previewKey, placeholderTransform);
				}
				default:
					throw new ArgumentOutOfRangeException(nameof(instances));
			}
		}).ToArray();
		// Unchanged entries still produce default tuples, so this is empty only when no entities
		// were passed.
		if (!previewInformation.Any())
		{
			return Enumerable.Empty<(SentModelInstance, object)>();
		}
		Dictionary<AssetModelKey, string> assetFilePaths = new Dictionary<AssetModelKey, string>();
		try
		{
			// Item1 runs before asset data is fetched and Item2 runs in the finally block, so the
			// end callback also runs when loading throws or is cancelled.
			assetDataDownloadFeedbackHandling.Item1?.Invoke();
			// Default keys are filtered out, and the variant IDs of each source are fetched in a
			// single call.
			foreach (var assetSourceGroup in previewInformation.Where(((RendererInstanceId, AssetModelKey, dmat4) t) => t.Item2 != default(AssetModelKey)).GroupBy(((RendererInstanceId, AssetModelKey, dmat4) t) => t.Item2.Source))
			{
				Guid[] variantIds = assetSourceGroup.Select(((RendererInstanceId, AssetModelKey, dmat4) t) => t.Item2.VariantId).ToArray();
				if (assetSourceGroup.Key == Eltador.Cad.Assets.AssetSourceType.Local || _assetLibrarySourceState.UseLegacyOfflineAssets)
				{
					_legacyAssetLoader.LoadPackages(variantIds, cancellationToken);
					foreach (var entry in assetSourceGroup)
					{
						AssetModelKey modelKey = entry.Item2;
						// A path is recorded only when the provider returns one; a key without a
						// path makes the dictionary lookup during sending throw
						// KeyNotFoundException.
						if (_legacyAssetFileProvider.TryGetFilePath(modelKey.VariantId, out var filePath))
						{
							assetFilePaths[modelKey] = filePath;
						}
					}
					continue;
				}
				// The asynchronous download is awaited by blocking the current thread before cache
				// paths are read.
				_assetRendererDataProvider.DownloadAssetsToCacheAsync(variantIds, cancellationToken).GetAwaiter().GetResult();
				foreach (var entry in assetSourceGroup)
				{
					AssetModelKey modelKey = entry.Item2;
					assetFilePaths[modelKey] = _assetRendererDataProvider.GetPathToCachedAssetRendererData(modelKey);
				}
			}
		}
		finally
		{
			assetDataDownloadFeedbackHandling.Item2?.Invoke();
		}
		List<(SentModelInstance, object)> results = new List<(SentModelInstance, object)>();
		using (_rendererAssetWorldState.BeginEditingScope())
		{
			// Each entry's index divided by the chunk size gives its chunk: indices 0 to 24 form
			// chunk 0, indices 25 to 49 form chunk 1.
			foreach (var chunk in previewInformation.Select(((RendererInstanceId, AssetModelKey, dmat4) t, int i) => (Item: t, Chunk: i / AssetPreviewChunkSize)).GroupBy(t => t.Chunk, t => t.Item))
			{
				foreach (var entry in chunk)
				{
					var (instanceId, assetModelKey, transform) = entry;
					cancellationToken.ThrowIfCancellationRequested();
					if (assetModelKey == default(AssetModelKey))
					{
						// A (null, null) result keeps the results aligned with the input.
						results.Add((null, null));
						continue;
					}
					// A model already in the world state is reused, and a key repeated within the
					// same call is sent only once, because SendAsset registers it.
					if (!_rendererAssetWorldState.TryGetModel(assetModelKey, out SentAssetModel model))
					{
						int modelId = _eltadorViewIdManager.ModelIds.GetId();
						string assetFilePath = assetFilePaths[assetModelKey];
						// When no parent asset ID is found, the variant ID serves as the parent.
						Guid parentAssetId = _assetRendererDataProvider.FindAssetId(assetModelKey) ?? assetModelKey.VariantId;
						model = SendAsset(assetModelKey, modelId, worldApi, assetFilePath, parentAssetId);
					}
					object previewData;
					if (instanceId.Type == SceneEntityType.PLACEHOLDER)
					{
						// The placeholder is looked up by the preview model key, pinned and then
						// removed as unselectable. When none is found, the record holds the
						// default model.
						if (_rendererAssetWorldState.TryGetPlaceholderModel((AssetModelKey)model, out var placeholderModel))
						{
							placeholderModel.Pin();
							_rendererAssetWorldState.RemovePlaceholderInstance(placeholderModel, instanceId.InstanceId, PlaceholderModelType.Unselectable);
						}
						previewData = new PlaceholderInstanceData
						{
							InstanceId = instanceId.InstanceId,
							Model = placeholderModel,
							Transform = transform.ToPlaceholderTransformation()
						};
					}
					else
					{
						if (!_rendererAssetWorldState.TryGetAssetInstance(instanceId, out (SentModelInstance, dmat4) currentInstance))
						{
							throw new InvalidOperationException("Unable to locate the current instance in the asset world state");
						}
						previewData = new OriginalAssetModelInstance
						{
							Instance = currentInstance.Item1,
							Model = (SentAssetModel)currentInstance.Item1.Model,
							Transform = transform
						};
						// Only the renderer instance is removed here; the world state entry of the
						// original stays in place.
						worldApi.RemoveModelInstance((int)instanceId.ModelId, (int)instanceId.InstanceId);
					}
					SentModelInstance sentModelInstance = SendModelInstance(model, transform, worldApi);
					results.Add((sentModelInstance, previewData));
					// Queued so that DeactivateAssetPreview can later remove this preview and, for
					// placeholders, restore the original.
					_previewedAssets.Enqueue(((RendererInstanceId)sentModelInstance, previewData));
				}
				if (updateWorldForEachChunk)
				{
					// With per-chunk updates the renderer shows each batch of 25 as it is sent.
					// Otherwise, updating the world is left to the caller.
					worldApi.UpdateWorld(null);
				}
			}
		}
		return results;
	}

	private SentAssetModel SendAsset(AssetModelKey modelKey, int modelId, IEltadorWorldApi worldApi, string assetFilePath, Guid parentAssetId)
	{
		// The world state is checked again, so a key that was already sent is not loaded twice;
		// either way the model is added to the world state below.
		if (!_rendererAssetWorldState.TryGetModel(modelKey, out SentAssetModel worldStateModel))
		{
			AssetPackage assetPackage = _rendererAssetLoader.LoadAssetPackage(assetFilePath, modelKey.VariantId, parentAssetId);
			// GetPreviewMaterial is passed as the callback that supplies material IDs while the
			// model data is built.
			var (modelData, newMaterials) = _rendererAssetLoader.CreateModelData(modelKey, assetPackage, GetPreviewMaterial);
			foreach (AssetLoader.NewMaterial newMaterial in newMaterials)
			{
				MaterialParameter materialParameter = newMaterial.Material.Material;
				TextureParams textureParams = newMaterial.Material.Texture;
				EltadorResult eltadorResult = worldApi.AddMaterial(newMaterial.Id, ref materialParameter, ref textureParams);
				// A material that fails to send is only logged and the model is still created,
				// whereas a failure to create the model throws.
				if (eltadorResult != EltadorResult.SUCCESS)
				{
					_logger.LogError($"Unable to send asset material {newMaterial.Filename} to renderer: {eltadorResult}.");
				}
			}
			EltadorResult createModelResult = worldApi.CreateModelFromGeometryExtended(modelId, modelData);
			if (createModelResult != EltadorResult.SUCCESS)
			{
				throw new EltadorRendererException(createModelResult, $"Failed to preview asset {modelKey.VariantId}");
			}
			// The new record starts without counted instances; each successful SendModelInstance
			// increments its usage count.
			worldStateModel = new SentAssetModel
			{
				ModelId = modelId,
				VariantId = modelKey.VariantId,
				Customizations = modelKey.ParametricOptions,
				Source = modelKey.Source
			};
		}
		_rendererAssetWorldState.AddModel(worldStateModel);
		return worldStateModel;
	}

	private (int GeometryId, bool IsNew) GetPreviewMaterial(Guid assetId, Eltador.Cad.Assets.AssetSourceType source, string materialName, Eltador.Assets.Customization.IMaterialCustomizationData customizationData)
	{
		// The key combines this controller with the asset, source, material name and customisation
		// data.
		var previewMaterialKey = (this, assetId, source, materialName, customizationData);
		if (_materialCollection.HasId(new Eltador.Cad.ExportedWorld.ExportId(previewMaterialKey), out var id))
		{
			return (GeometryId: id, IsNew: true);
		}
		_previewMaterials[previewMaterialKey] = _materialCollection.GetId(new Eltador.Cad.ExportedWorld.ExportId(previewMaterialKey));
		return (GeometryId: _materialCollection.GetId(new Eltador.Cad.ExportedWorld.ExportId(previewMaterialKey)), IsNew: false);
	}

	private SentModelInstance SendModelInstance(SentAssetModel model, dmat4 transformation, IEltadorWorldApi api, int? instanceId = null)
	{
		dmat4 NormalizeTransformation(dmat4 t)
		{
			// The homogeneous matrix is divided by its m33 element, so a matrix with m33 = 2 has
			// every element halved and ends with m33 = 1.
			if (!t.m33.Equals(1.0))
			{
				t /= t.m33;
			}
			return t;
		}
		ModelInstanceParams instanceParams = ModelInstanceParams.FromMatrix(NormalizeTransformation(transformation).ToFloatMat4());
		// An explicit ID restores a previous instance; otherwise a new ID is taken from the
		// model's own allocator.
		int resolvedInstanceId = instanceId ?? model.InstanceIds.GetId();
		EltadorResult eltadorResult = api.AddModelInstance(model.ModelId, resolvedInstanceId, ref instanceParams);
		if (eltadorResult != EltadorResult.SUCCESS)
		{
			throw new EltadorRendererException(eltadorResult, $"Failed to preview asset {model.VariantId}");
		}
		// The count rises only after the renderer accepted the instance, since a failure throws
		// before this line.
		model.UsageCount++;
		return new SentModelInstance
		{
			InstanceId = resolvedInstanceId,
			Model = model
		};
	}

	public void ClearPreviewedAssets()
	{
		// Removes all queued previews without re-adding the placeholders they replaced.
		DeactivateAssetPreview(replaceWithPlaceholders: false);
	}

	public void DeactivateAssetPreview()
	{
		// Removes all queued previews and re-adds the replaced placeholders as unselectable
		// instances, the type removed during activation.
		DeactivateAssetPreview(replaceWithPlaceholders: true);
	}

	private void DeactivateAssetPreview(bool replaceWithPlaceholders)
	{
		if (!_previewedAssets.Any())
		{
			return;
		}
		using IEltadorApiScope eltadorApiScope = _instance.BeginApiScope();
		if (!eltadorApiScope.TryGetWorldApi(out var worldApi))
		{
			// Unlike the activation methods, a missing world API returns silently here and leaves
			// the queue untouched.
			return;
		}
		int processedItemCount = 0;
		for (IEnumerable<(RendererInstanceId, object)> chunk = Take(); chunk.Any(); chunk = Take())
		{
			foreach (var (rendererInstanceId, previewData) in chunk)
			{
				worldApi.RemoveModelInstance((int)rendererInstanceId.ModelId, (int)rendererInstanceId.InstanceId);
				// Only placeholder records are restored; for geometry records the preview instance
				// is just removed.
				if (replaceWithPlaceholders && previewData is PlaceholderInstanceData placeholderInstanceData)
				{
					_rendererAssetWorldState.AddPlaceholderInstance(placeholderInstanceData.Model, placeholderInstanceData.InstanceId, placeholderInstanceData.Transform, PlaceholderModelType.Unselectable);
				}
			}
			// The world is updated after each chunk of removals.
			RendererAssetInteractionHelper.UpdateWorld(_instance);
		}
		// Models are pruned only after every preview instance has been removed.
		_rendererAssetWorldState.RemoveUnusedModels();
		// The queue is drained only at the end, because Take reads it by offset instead of
		// dequeuing.
		while (!_previewedAssets.IsEmpty)
		{
			_previewedAssets.TryDequeue(out (RendererInstanceId, object) _);
		}
		IEnumerable<(RendererInstanceId, object)> Take()
		{
			// The offset is passed by value when Skip is called. With 60 queued entries successive
			// calls return 25, 25, 10 and then nothing, which ends the loop.
			IEnumerable<(RendererInstanceId, object)> result = _previewedAssets.Skip(processedItemCount).Take(AssetPreviewChunkSize);
			processedItemCount += result.Count();
			return result;
		}
	}
}
