/*
 * Builds material customization view models, one per customizable submesh, for one variant of an
 * asset across a set of placed instances, and sends edits made in them to the renderer. The list
 * loads lazily on the first read of MaterialCustomizations. The asset is downloaded if it is not
 * local, its renderer definition is read, and each submesh with a partial or selective
 * customization gets a view model seeded with every instance's existing data. Any load exception
 * is kept in LoadError. When a view model changes state, the current values are merged into each
 * instance's data, and only instances that changed are sent to the interaction controller. While
 * SuppressChanges is true, that update is deferred.
 */
using Eltador.ExtensionMethods;
using Eltador.FileFormats.AssetFormat;
using Eltador.IO;
using Eltador.Materials;
using Eltador.Renderer;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Eltador.Gui.RendererAssetLibrary
{
    public class AssetCustomizationsViewModel : ObservableObject
    {
        /// <summary>
        /// Each placed instance paired with its current customizations, or null when it has none.
        /// This order fixes the order of the per-instance values handed to each view model.
        /// </summary>
        private readonly List<(RendererInstanceId rendererId, Eltador.Assets.Customization.PlacedAssetCustomizations? customizationData)> _instances;
        private readonly Assets.AssetViewModel _asset;
        private readonly int _variantIndex;
        private readonly AssetsModernApi.IAssetRendererDefinitionProvider _definitionProvider;
        private readonly AssetsModernApi.IAssetRendererDataProvider _dataProvider;
        private readonly AssetLoader _assetLoader;
        private readonly Eltador.RendererAssetLibrary.IRendererAssetInteractionController _interactionController;
        private readonly IImageLoader _imageLoader;

        /// <summary>
        /// LazyInitializer uses these three fields to start the load once. Setting the flag to true
        /// in the constructor prevents the load from ever running.
        /// </summary>
        private Task _itemsLoadTask;
        private object _loadSync;
        private bool _itemsLoadTaskInitialized;
        /// <summary>
        /// Only the latest deferred update is kept, since each suppressed change overwrites it.
        /// That is enough because the update always rebuilds from the full current state.
        /// </summary>
        private Action _pendingUpdate;
        private IReadOnlyList<IAssetMaterialCustomizationViewModel> _materialCustomizations;
        private Exception _loadError;
        private bool _suppressChanges;

        public IReadOnlyList<IAssetMaterialCustomizationViewModel> MaterialCustomizations
        {
            get
            {
                // The first read starts LoadCustomizationDataAsync and returns without waiting, so
                // the result is null until the load finishes. The private setter then raises a
                // property change with the list.
                LazyInitializer.EnsureInitialized(
                    ref _itemsLoadTask,
                    ref _itemsLoadTaskInitialized,
                    ref _loadSync,
                    LoadCustomizationDataAsync);
                return _materialCustomizations;
            }
            private set => SetProperty(ref _materialCustomizations, value);
        }

        public Exception LoadError
        {
            get => _loadError;
            private set { if (SetProperty(ref _loadError, value)) RaisePropertyChanged(nameof(HasLoadError)); }
        }

        public bool HasLoadError => LoadError != null;

        public bool SuppressChanges
        {
            get => _suppressChanges;
            set
            {
                // Only a change to false replays the deferred update; setting false when it is
                // already false does nothing.
                if (SetProperty(ref _suppressChanges, value) && !value)
                {
                    _pendingUpdate?.Invoke();
                    _pendingUpdate = null;
                }
            }
        }

        public AssetCustomizationsViewModel(
            IEnumerable<(RendererInstanceId rendererId, Eltador.Assets.Customization.PlacedAssetCustomizations? customizationData)> instances,
            Assets.AssetViewModel asset,
            int variantIndex,
            AssetsModernApi.IAssetRendererDefinitionProvider definitionProvider,
            AssetsModernApi.IAssetRendererDataProvider dataProvider,
            AssetLoader assetLoader,
            Eltador.RendererAssetLibrary.IRendererAssetInteractionController interactionController,
            IImageLoader imageLoader)
        {
            _instances = instances.ToList();
            _asset = asset;
            _variantIndex = variantIndex;
            _definitionProvider = definitionProvider;
            _dataProvider = dataProvider;
            _assetLoader = assetLoader;
            _interactionController = interactionController;
            _imageLoader = imageLoader;

            // A variant without material customization gets an empty list and is marked as loaded,
            // so the getter never starts a load.
            if (!asset.Variants[variantIndex].HasMaterialCustomization)
            {
                _itemsLoadTaskInitialized = true;
                MaterialCustomizations = new IAssetMaterialCustomizationViewModel[0];
            }
        }

        private async Task LoadCustomizationDataAsync()
        {
            _itemsLoadTaskInitialized = true;

            try
            {
                if (_asset.Source != Cad.Assets.AssetSourceType.Local)
                {
                    // Non-local assets are fetched into the cache first, because the definition
                    // path and material files below are read from there.
                    await _dataProvider.DownloadAssetsToCacheAsync(new[] { _asset.AssetId }, CancellationToken.None);
                }

                var assetDir = Path.GetDirectoryName(_definitionProvider.GetPathToCachedAssetRendererDefinition(_asset.AssetId, _asset.Source));

                var assetDefinition = _definitionProvider.GetAssetRendererDefinition(_asset.AssetId, _asset.Source);

                // Maps a material index to its packed file in the materials folder beside the
                // cached definition. It reads assetDefinition only when called, which happens
                // after the null check.
                string PackedMatPath(int index) =>
                    Path.Combine(assetDir, "materials", assetDefinition.Materials[index]);

                if (assetDefinition == null)
                {
                    MaterialCustomizations = new IAssetMaterialCustomizationViewModel[0];
                    return;
                }

                var variantData = assetDefinition.Variants[_variantIndex];

                var viewModels = new List<IAssetMaterialCustomizationViewModel>();

                // Each submesh is keyed as (mesh index, submesh index). The same key looks up
                // instance customizations and keys the renderer update. Each key yields at most
                // one view model.
                for (short i = 0; i < variantData.Meshes.Length; i++)
                {
                    var mesh = variantData.Meshes[i];
                    for (short j = 0; j < mesh.SubMeshes.Length; j++)
                    {
                        var submeshKey = (i, j);

                        var matCustomization = mesh.SubMeshes[j].MaterialCustomization;
                        if (matCustomization is PartialAssetMaterialCustomization partialMatCustomization)
                        {
                            // Unpacking runs on the thread pool, so the calling thread is not held
                            // while material files are read.
                            var originalMaterial = await Task.Run(() => _assetLoader.UnpackMaterial(_asset.AssetId, _asset.Source, PackedMatPath(mesh.SubMeshes[j].MaterialIndex)));
                            viewModels.Add(new PartialAssetCustomizationViewModel(
                                submeshKey,
                                originalMaterial,
                                partialMatCustomization,
                                GetMaterialCustomizationData<Eltador.Assets.Customization.PlacedAssetPartialMaterial>(submeshKey)) { Index = viewModels.Count + 1 });
                        }
                        else if (matCustomization is SelectiveAssetMaterialCustomization selectiveMatCustomization)
                        {
                            // The submesh's own material comes first, then the alternatives. For
                            // example, material 2 with alternatives [5, 7] gives [2, 5, 7], and
                            // each entry is paired with its index as a short.
                            var materialIndices = new List<int>(selectiveMatCustomization.AlternativeMaterialIndices.Length + 1) { mesh.SubMeshes[j].MaterialIndex };
                            materialIndices.AddRange(selectiveMatCustomization.AlternativeMaterialIndices);
                            var materials = await Task.Run(() => materialIndices.Select(mi =>
                                    ((short)mi, _assetLoader.UnpackMaterial(_asset.AssetId, _asset.Source, PackedMatPath(mi)))).ToArray());
                            viewModels.Add(new SelectiveAssetCustomizationViewModel(
                                submeshKey,
                                materials.ToList(),
                                GetMaterialCustomizationData<Eltador.Assets.Customization.AlternativeMaterial>(submeshKey),
                                _imageLoader) { Index = viewModels.Count + 1 });
                        }
                    }
                }

                // Handlers are attached only after every view model is built and before the list
                // is published.
                foreach (var vm in viewModels)
                {
                    vm.StateChanged += AssetCustomizationViewModel_StateChanged;
                }

                MaterialCustomizations = viewModels;
            }
            catch (Exception ex)
            {
                // A failure at any step, including download or unpacking, is stored.
                // MaterialCustomizations is then never assigned and stays null.
                LoadError = ex;
            }
        }


        /// <summary>
        /// Yields one entry per instance, in _instances order. The entry is null when the instance
        /// has no customizations, has no entry for this submesh, or holds data of a different
        /// customization type than T.
        /// </summary>
        private IEnumerable<T?> GetMaterialCustomizationData<T>(
            (short meshIndex, short submeshIndex) submeshKey) where T : struct =>
            _instances.Select(i =>
            {
                (_, var customizationData) = i;
                if (customizationData is Eltador.Assets.Customization.PlacedAssetCustomizations pac)
                {
                    if (pac.SubmeshMaterials.TryGetValue(submeshKey, out var publicMaterialCustomization)
                        && publicMaterialCustomization is T tc)
                    {
                        return (T?)tc;
                    }
                }
                return null;
            });


        private void AssetCustomizationViewModel_StateChanged(object sender, EventArgs e)
        {
            void updateCustomizationsOnRenderer()
            {
                // we are always setting all currently customized submesh materials as new customization as we
                // cannot merge two existing customizations on the renderer.
                var changedInstances = new List<(IEnumerable<RendererInstanceId> instanceIds, Eltador.Assets.Customization.PlacedAssetCustomizations? customizationData)>();
                // Mixed-value view models are skipped, so each instance keeps its own value for
                // that submesh. An uncustomized view model maps to null, which means "remove this
                // submesh's customization".
                var cachedCustomizations = MaterialCustomizations
                    .Where(m => !m.IsMultiValue)
                    .Select(m => m.IsCustomized ? m.GetData() : (m.SubmeshKey, null))
                    .ToDictionary(m => m.Value.Item1, m => m.Value.Item2);

                foreach (var (rendererId, customizationData) in _instances)
                {
                    // Each instance starts from a new dictionary filled from its own submesh
                    // materials, so merging never alters the stored instance data.
                    var original = new Dictionary<(short meshIndex, short submeshIndex), Eltador.Assets.Customization.IMaterialCustomizationData>();
                    customizationData?.SubmeshMaterials.ForEach(sm => original.Add(sm.Key, sm.Value));

                    var isChanged = false;
                    foreach (var customization in cachedCustomizations)
                    {
                        if (customization.Value == null)
                        {
                            if (original.ContainsKey(customization.Key))
                            {
                                isChanged = true;
                                original.Remove(customization.Key);
                            }
                            continue;
                        }
                        // For example, an instance with {(0,0): A} merged with {(0,0): B, (0,1):
                        // null} has (0,0) replaced by B. Key (0,1) is absent, so nothing is
                        // removed, and the instance counts as changed.
                        if (!original.ContainsKey(customization.Key) || !original[customization.Key].Equals(customization.Value))
                        {
                            isChanged = true;
                            original[customization.Key] = customization.Value;
                        }
                    }

                    // Instances whose merged data equals their original are left out. The
                    // controller is still called when the list is empty.
                    if (isChanged)
                    {
                        changedInstances.Add((
                            new List<RendererInstanceId>() { rendererId },
                            new Eltador.Assets.Customization.PlacedAssetCustomizations()
                            {
                                SubmeshMaterials = original
                            }));
                    }
                }

                _interactionController.CustomizeAssets(changedInstances);
            }

            if (SuppressChanges)
            {
                // remember this change to update the render setting after the batched update is done.
                _pendingUpdate = updateCustomizationsOnRenderer;
                return;
            }

            updateCustomizationsOnRenderer();
        }
    }
}
