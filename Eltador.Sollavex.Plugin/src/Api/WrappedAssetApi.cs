/*
 * Wraps the host's asset calls (place, create, modify, delete and transform lookup) and turns its
 * placement callbacks into events. A model asset's mesh arrays are pinned and handed to the host
 * as pointers for the span of one call. A flag shared by PlaceAsset and the two callbacks records
 * whether any asset was placed during the current placement, so EndAssetPlacement can report it.
 */
using System;
using Eltador.Cad.Assets;
using Eltador.Sollavex.Plugin.Api.Delegates;
using Eltador.Sollavex.Plugin.Api.LowLevel;
using Eltador.Sollavex.Plugin.Api.Marshaling;
using GlmSharp;
using PlaceableAsset = Eltador.Sollavex.Plugin.Api.Marshaling.PlaceableAsset;

namespace Eltador.Sollavex.Plugin.Api
{
    /// <summary>
    /// Places, creates and edits assets through the host and raises the host's placement callbacks
    /// as events.
    /// </summary>
    public class WrappedAssetApi : UnmanagedCallbackHandler<AssetDelegateContainer>, IWrappedAssetApi
    {
        private readonly IHostApi _hostApi;
        private readonly ICadDispatcher _cadDispatcher;
        private readonly ILogger _logger;
        /// <summary>
        /// PlaceAsset clears this flag, OnAssetPlaced sets it and OnEndAssetPlacement reads it. It
        /// stays set until the next PlaceAsset, so a later end callback with no new placement still
        /// reports true.
        /// </summary>
        private bool _assetPlacedDuringPlacement;

        public event EventHandler<EndPlacementEventArgs> EndAssetPlacement;
        public event EventHandler<AssetPlacedEventArgs> AssetPlaced;

        public WrappedAssetApi(IHostApi hostApi, ICadDispatcher cadDispatcher, ILogger logger)
        {
            _hostApi = hostApi;
            _cadDispatcher = cadDispatcher;
            _logger = logger;

            InitializeUnmanagedCallbacks();
        }

        protected override AssetDelegateContainer CreateCallbackContainer() => new(OnEndAssetPlacement, OnAssetPlaced);

        protected override void RegisterCallbacks(AssetDelegateContainer callbacks) =>
            _cadDispatcher.Invoke(() => _hostApi.RegisterAssetEvents(callbacks));

        protected override void UnregisterCallbacks() => _cadDispatcher.Invoke(_hostApi.UnregisterAssetEvents);

        private void OnEndAssetPlacement()
        {
            try
            {
                EndAssetPlacement?.Invoke(this, new EndPlacementEventArgs(_assetPlacedDuringPlacement));
            }
            catch (Exception e)
            {
                _logger.LogException(e);
            }
        }

        private void OnAssetPlaced(Guid assetId, AssetSourceType assetSourceType)
        {
            // Set before the handlers run, so the placement is recorded even if a subscriber
            // throws.
            _assetPlacedDuringPlacement = true;
            try
            {
                AssetPlaced?.Invoke(this, new AssetPlacedEventArgs { AssetId = assetId, AssetSource = assetSourceType });
            }
            catch (Exception e)
            {
                _logger.LogException(e);
            }
        }

        public void PlaceAsset(Models.PlaceableAsset asset, string parametricOptionsData)
        {
            // Cleared before the host call, so a placement that ends with no asset placed reports
            // false.
            _assetPlacedDuringPlacement = false;
            WithMarshaled(asset, marshaled => _hostApi.PlaceAsset(marshaled, parametricOptionsData));
        }

        public AssetApiOperationResult CreateAsset(Models.PlaceableAsset asset, dmat4 transform, AssetScalingData scalingData, string parametricOptionsData)
        {
            // The host's result is assigned inside the callback while the mesh is still pinned.
            // CreateFailed is only the starting value the captured local needs before it is read.
            var result = AssetApiOperationResult.CreateFailed;
            WithMarshaled(asset, marshaled => result = _hostApi.CreateAsset(marshaled, transform, scalingData, parametricOptionsData));
            return result;
        }

        public AssetApiOperationResult ModifyAsset(Guid objectId, dmat4 transform, AssetScalingData scalingData, string parametricOptionsData) =>
            _hostApi.ModifyAsset(objectId, transform, scalingData, parametricOptionsData);

        public AssetApiOperationResult DeleteAsset(Guid objectId) => _hostApi.DeleteAsset(objectId);

        public dmat4 GetTransform(Guid objectId)
        {
            // The host fills the matrix through the out parameter.
            _hostApi.GetTransform(objectId, out var transform);
            return transform;
        }

        /// <summary>
        /// The bounding box is brought up to date by asking the host to reset the object.
        /// </summary>
        public void UpdateBoundingBox(Guid objectId) => _hostApi.ResetObject(objectId);

        public Guid GetFirstObjectInHierarchy(Guid objectId) => _hostApi.GetFirstObjectInHierarchy(objectId);

        /// <summary>
        /// The host reads the mesh through pointers, so the arrays stay pinned for the call.
        /// </summary>
        private static unsafe void WithMarshaled(Models.PlaceableAsset asset, Action<PlaceableAsset> call)
        {
            // fixed pins both arrays so the garbage collector cannot move them while the host
            // reads through the pointers. The pointers are valid only inside this block, so the
            // host must not keep them after the call. An empty array gives a null pointer with
            // length zero.
            fixed (vec3* vertices = asset.VerticesInVwSpace)
            fixed (int* indices = asset.TriangleIndices)
            {
                call(new PlaceableAsset(asset.Id, asset.Name, vertices, asset.VerticesInVwSpace.Length,
                    indices, asset.TriangleIndices.Length, asset.AssetSource));
            }
        }
    }
}
