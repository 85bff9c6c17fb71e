/*
 * Bridges the host application's VGS callbacks to the plugin's viewport, camera, material, tool
 * and data services. The constructor stores its collaborators and then allocates a handle whose
 * target is a VgsDelegateContainer holding one delegate per callback. Binding that target
 * registers it with the plugin API, and releasing it unregisters it; both calls run on the UI
 * thread. Most callbacks turn their arguments into model objects such as lights, asset objects or
 * materials and pass them, with the callback metadata, to the viewport controller. Mesh geometry
 * arrives in pieces: a tessellation-updated callback resets a per-request list, mesh-data
 * callbacks append to it, and a tessellation-deleted callback hands the collected parts on and
 * empties the list.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Eltador.Sollavex.Plugin.Api.Delegates;
using Eltador.Sollavex.Plugin.Models;
using GlmSharp;

namespace MaterialConversion
{
    /// <summary>
    /// Owns the handle around the VGS delegate container and routes each callback to the matching
    /// collaborator.
    /// </summary>
    public sealed class DelegateContainerHost : ManagedHandleBase<VgsDelegateContainer>
    {
        private readonly IPluginApi _sollavexInterface;
        private readonly CommandRouter _vwSynchronizer;
        private readonly Logger _logger;
        private readonly IImageConverter _imageConverter;
        private readonly ICameraSetter _cameraSetter;
        private readonly IViewportController _viewportController;
        private readonly IMaterialStore _materialStore;
        private readonly IToolHandle _toolHandle;
        private readonly IDataStore _dataStore;
        /// <summary>
        /// Mesh parts collected between a tessellation-updated and a tessellation-deleted callback,
        /// keyed by the request id from the callback metadata rather than by tessellation id. All
        /// pieces that arrive under one request therefore end up in the same list.
        /// </summary>
        private readonly ConcurrentDictionary<Guid, List<MeshPart>> _viewportMeshes =
            new ConcurrentDictionary<Guid, List<MeshPart>>();

        public DelegateContainerHost(IPluginApi sollavexInterface, CommandRouter vwSynchronizer, Logger logger,
            IImageConverter imageConverter, ICameraSetter cameraSetter, IViewportController viewportController,
            IMaterialStore materialStore, IToolHandle toolHandle, IDataStore dataStore)
        {
            _sollavexInterface = sollavexInterface;
            _vwSynchronizer = vwSynchronizer;
            _logger = logger;
            _imageConverter = imageConverter;
            _cameraSetter = cameraSetter;
            _viewportController = viewportController;
            _materialStore = materialStore;
            _toolHandle = toolHandle;
            _dataStore = dataStore;
            // Every field is assigned before AllocateHandle runs, so any override it reaches
            // (CreateTarget, BindTarget) already sees its collaborators set.
            AllocateHandle();
        }

        protected override VgsDelegateContainer CreateTarget()
        {
            // The arguments are positional, so they must follow the order of
            // VgsDelegateContainer's constructor parameters. A handler placed in the wrong slot
            // would be wired to the wrong callback, or the code would fail to compile if the
            // delegate types differ.
            return new VgsDelegateContainer(
                new CallbackDelegates.TessellationQualityDelegate(OnTessellationQuality),
                new CallbackDelegates.SimpleNotifyDelegate(OnSimpleNotify),
                new CallbackDelegates.CameraChangedDelegate(OnCameraChanged),
                new CallbackDelegates.ChangeRevokedDelegate(OnChangeRevoked),
                new CallbackDelegates.ChangeNotifiedDelegate(OnChangeNotified),
                new CallbackDelegates.HeliodonDataDelegate(OnHeliodonData),
                new CallbackDelegates.HeliodonSelectedDelegate(OnHeliodonSelected),
                new CallbackDelegates.AssetInstanceSetDelegate(OnAssetInstanceSet),
                new CallbackDelegates.AssetInstanceUpdatedDelegate(OnAssetInstanceUpdated),
                new CallbackDelegates.AssetInstanceRemovedDelegate(OnAssetInstanceRemoved),
                new CallbackDelegates.LightRemovedDelegate(OnLightRemoved),
                new CallbackDelegates.SpotLightDefinedDelegate(OnSpotLightDefined),
                new CallbackDelegates.PointLightDefinedDelegate(OnPointLightDefined),
                new CallbackDelegates.DirectionalLightDefinedDelegate(OnDirectionalLightDefined),
                new CallbackDelegates.MeshLightDefinedDelegate(OnMeshLightDefined),
                new CallbackDelegates.IesLightDefinedDelegate(OnIesLightDefined),
                new CallbackDelegates.LightUpdatedDelegate(OnLightUpdated),
                new CallbackDelegates.MaterialNamedDelegate(OnMaterialNamed),
                new CallbackDelegates.MaterialDefinedDelegate(OnMaterialDefined),
                new CallbackDelegates.MaterialRemovedDelegate(OnMaterialRemoved),
                new CallbackDelegates.ObjectTessellationDelegate(OnObjectTessellation),
                new CallbackDelegates.ObjectMaterialsSetDelegate(OnObjectMaterialsSet),
                new CallbackDelegates.ObjectTransformedDelegate(OnObjectTransformed),
                new CallbackDelegates.ObjectRemovedDelegate(OnObjectRemoved),
                new CallbackDelegates.TessellationCreatedDelegate(OnTessellationCreated),
                new CallbackDelegates.TessellationUpdatedDelegate(OnTessellationUpdated),
                new CallbackDelegates.MeshDataDelegate(OnMeshData),
                new CallbackDelegates.TessellationDeletedDelegate(OnTessellationDeleted),
                new CallbackDelegates.TessellationRemovedDelegate(OnTessellationRemoved),
                new CallbackDelegates.ProjectChangedDelegate(OnProjectChanged)
                );
        }

        protected override void BindTarget(VgsDelegateContainer container)
        {
            ((ITaskRunner)_vwSynchronizer).ExecuteInUiThread(() =>
            {
                // Registration is marshaled onto the UI thread through the ITaskRunner view of
                // _vwSynchronizer. The lambda captures the container passed in, so the instance
                // built by CreateTarget is the one that gets registered.
                _sollavexInterface.RegisterVgsEvents(container);
            });
        }

        /// <summary>
        /// Unregistration goes through the same UI-thread runner as registration, so both calls
        /// happen on one thread.
        /// </summary>
        protected override void ReleaseTargetResources()
        {
            ((ITaskRunner)_vwSynchronizer).ExecuteInUiThread(_sollavexInterface.UnregisterVgsEvents);
        }

        #region VGS delegates
        void OnTessellationQuality(CallbackMetadata metadata, ProjectionKind projectionKind)
        {
            _viewportController.SetMode(metadata, projectionKind);
        }

        void OnSimpleNotify(CallbackMetadata metadata)
        {
            // The material store entry for the request is dropped before the viewport item is
            // removed.
            _materialStore.Remove(metadata.RequestId);
            _viewportController.RemoveItem(metadata);
        }

        void OnCameraChanged(CallbackMetadata metadata, SollavexCamera camera)
        {
            _cameraSetter.SetCamera(metadata.RequestId, camera);
        }

        void OnChangeRevoked(CallbackMetadata metadata, VgsId itemId)
        {
            // The tool and the material store entry for the request are activated first, and only
            // then is the item selected in the viewport.
            _toolHandle.ActivateTool(metadata.RequestId);
            _materialStore.Activate(metadata.RequestId);
            _viewportController.SelectItem(metadata, itemId);
        }

        void OnChangeNotified(CallbackMetadata metadata, VgsId itemId)
        {
            _viewportController.DeselectItem(metadata, itemId);
        }

        void OnHeliodonData(CallbackMetadata metadata, VgsId heliodonId, LocationData location)
        {
            // The raw location is not forwarded; SolarClock.CreateSunPosition derives a sun
            // position from it, and that position is what the viewport receives as the heliodon's
            // transform.
            _viewportController.SetItemTransform(metadata, heliodonId, SolarClock.CreateSunPosition(location));
        }

        void OnHeliodonSelected(CallbackMetadata metadata, VgsId heliodonId)
        {
            _viewportController.ResetItemTransform(metadata, heliodonId);
        }

        void OnAssetInstanceSet(CallbackMetadata metadata, VgsId instanceId, ObjectRecord record)
        {
            // Copies the record's id, transform, visibility and material into an AssetObject keyed
            // by the instance id.
            var asset = new AssetObject(instanceId, record.Id, record.Transform, record.IsVisible, record.Material);
            _viewportController.SetItemStyle(metadata, instanceId, asset);
        }

        void OnAssetInstanceUpdated(CallbackMetadata metadata, VgsId instanceId, ObjectRecord record)
        {
            // Builds the AssetObject the same way as OnAssetInstanceSet but calls ApplyItemStyle,
            // so the set and update paths differ only in which viewport controller method they
            // call.
            var asset = new AssetObject(instanceId, record.Id, record.Transform, record.IsVisible, record.Material);
            _viewportController.ApplyItemStyle(metadata, instanceId, asset);
        }

        void OnAssetInstanceRemoved(CallbackMetadata metadata, VgsId instanceId)
        {
            _viewportController.ClearItemStyle(metadata, instanceId);
        }

        void OnLightRemoved(CallbackMetadata metadata, VgsId lightId)
        {
            _viewportController.SetItemOwner(metadata, lightId);
        }

        void OnSpotLightDefined(CallbackMetadata metadata, VgsId lightId, Double intensity, Priority priority, dvec3 position, dvec3 direction, dvec3 color, Double innerAngle, Double outerAngle)
        {
            // Packs every spot light parameter, including the inner and outer angles, into one
            // SpotLight value. Each light kind goes to its own viewport controller method.
            var light = new SpotLight(lightId, intensity, priority, position, direction, color, innerAngle, outerAngle);
            _viewportController.SetItemProperty(metadata, lightId, light);
        }

        void OnPointLightDefined(CallbackMetadata metadata, VgsId lightId, Double intensity, Priority priority, dvec3 position, dvec3 color)
        {
            var light = new PointLight(lightId, intensity, priority, position, color);
            _viewportController.SetItemFlag(metadata, lightId, light);
        }

        void OnDirectionalLightDefined(CallbackMetadata metadata, VgsId lightId, Double intensity, Priority priority, dvec3 direction, dvec3 color)
        {
            var light = new DirectionalLight(lightId, intensity, priority, direction, color);
            _viewportController.SetItemSource(metadata, lightId, light);
        }

        void OnMeshLightDefined(CallbackMetadata metadata, VgsId lightId, Double intensity, Priority priority, dmat4 transform, dvec3 color, VgsId meshId, VgsId[] StyleUuids, nuint size)
        {
            // A null style list becomes an empty array, so MeshLight never receives null.
            StyleUuids = StyleUuids ?? new VgsId[0];
            var light = new MeshLight(lightId, intensity, priority, transform, color, meshId, StyleUuids);
            _viewportController.SetItemShape(metadata, lightId, light);
        }

        void OnIesLightDefined(CallbackMetadata metadata, VgsId lightId, Double intensity, Priority priority, dmat4 transform, dvec3 color, Byte[] profileData, nuint profileSize)
        {
            // A null IES profile becomes an empty byte array before the IesLight is built.
            var light = new IesLight(lightId, intensity, priority, transform, color, profileData ?? new byte[0]);
            _viewportController.SetItemLayer(metadata, lightId, light);
        }

        void OnLightUpdated(CallbackMetadata metadata, VgsId lightId)
        {
            _viewportController.RemoveItemLayer(metadata, lightId);
        }

        void OnMaterialNamed(CallbackMetadata metadata, VgsId materialId, String path, nint imageSourceHandle, nint materialHandle, nint attachedImagesHandle)
        {
            // The path is made non-null first because both branches below, and SetItemText, use
            // it.
            path = path ?? String.Empty;

            Task<Material> materialTask;
            IImageSource imageSource;
            // When the handle resolves to an IImageSource, the material is built right away and
            // wrapped in a completed task. Otherwise it is loaded asynchronously by path. Either
            // way the viewport controller gets a Task<Material>.
            if (TypeCastHelper.TryGetObject<IImageSource>(imageSourceHandle, out imageSource))
            {
                var material = imageSource.Convert();
                EltadorMaterial eltadorMaterial;
                // The attached data is set only when both the material handle and the
                // attached-images handle resolve. If either lookup fails, the converted material
                // is used without it.
                if (TypeCastHelper.TryGetObject<EltadorMaterial>(materialHandle, out eltadorMaterial))
                {
                    AttachedImages attachedImages;
                    if (TypeCastHelper.TryGetObject<AttachedImages>(attachedImagesHandle, out attachedImages))
                    {
                        material.Attached = eltadorMaterial.Convert(attachedImages);
                    }
                }
                materialTask = Task.FromResult(material);
            }
            else
            {
                // When no image source can be resolved, the material comes from the data store by
                // path. The task is passed on without being awaited here.
                materialTask = _dataStore.LoadAsync(path);
            }

            _viewportController.SetItemText(metadata, materialId, path, materialTask);
        }

        void OnMaterialDefined(CallbackMetadata metadata, VgsId materialId, dvec4 color, Boolean firstFlag, Boolean secondFlag, RawImage firstImage, RawImage secondImage, RawImage thirdImage, Double firstValue, RawImage fourthImage, Double secondValue, Double thirdValue)
        {
            // Each of the four raw images is converted on its own and passed to SetItemMatrix in
            // the same positions, between the colour and scalar arguments.
            var firstBitmap = _imageConverter.ConvertImage(firstImage);
            var secondBitmap = _imageConverter.ConvertImage(secondImage);
            var thirdBitmap = _imageConverter.ConvertImage(thirdImage);
            var fourthBitmap = _imageConverter.ConvertImage(fourthImage);
            _viewportController.SetItemMatrix(metadata, materialId, color, firstBitmap, secondBitmap, thirdBitmap, firstValue, fourthBitmap, secondValue, thirdValue);
        }

        void OnMaterialRemoved(CallbackMetadata metadata, VgsId materialId)
        {
            _viewportController.ClearItemText(metadata, materialId);
        }

        void OnObjectTessellation(CallbackMetadata metadata, VgsId objectId, VgsId tessellationId)
        {
            _viewportController.LinkItems(metadata, objectId, tessellationId);
        }

        void OnObjectMaterialsSet(CallbackMetadata metadata, VgsId objectId, VgsId[] StyleUuids, nuint size)
        {
            // A null material list becomes an empty array, so LinkItemGroup always receives an
            // array.
            StyleUuids = StyleUuids ?? new VgsId[0];
            _viewportController.LinkItemGroup(metadata, objectId, StyleUuids);
        }

        void OnObjectTransformed(CallbackMetadata metadata, VgsId objectId, dmat4 transform)
        {
            _viewportController.LinkItemTransform(metadata, objectId, transform);
        }

        void OnObjectRemoved(CallbackMetadata metadata, VgsId objectId)
        {
            _viewportController.UnlinkItems(metadata, objectId);
        }

        void OnTessellationCreated(CallbackMetadata metadata, VgsId tessellationId)
        {
            _viewportController.UnlinkItem(metadata, tessellationId);
        }

        void OnTessellationUpdated(CallbackMetadata metadata, VgsId tessellationId)
        {
            // Starts a new geometry batch for this request. Parts left over from an earlier batch
            // under the same request id are discarded.
            GetMeshes(metadata.RequestId).Clear();
        }

        void OnMeshData(CallbackMetadata metadata, VgsId tessellationId, dvec3[] pVertices, dvec3[] pNormals, dvec2[] pUvwTable, ivec3[] pMeshTri, nuint vertexCount, nuint normalCount, nuint uvCount, nuint triangleCount)
        {
            // Each missing array becomes an empty one, so every MeshPart holds four non-null
            // arrays. For example, a piece sent with no UVs gets a zero-length dvec2 array.
            pVertices = pVertices ?? new dvec3[0];
            pNormals = pNormals ?? new dvec3[0];
            pUvwTable = pUvwTable ?? new dvec2[0];
            pMeshTri = pMeshTri ?? new ivec3[0];
            // The part is appended to the request's list and goes nowhere else until
            // OnTessellationDeleted collects it.
            GetMeshes(metadata.RequestId).Add(new MeshPart(
                pMeshTri, pVertices, pNormals, pUvwTable
            ));
        }

        void OnTessellationDeleted(CallbackMetadata metadata, VgsId tessellationId)
        {
            // The snapshot must be taken before the clear on the next line. Reversing the two
            // would hand the viewport an empty array. For example, three parts from three
            // OnMeshData calls become a three-element array, and the list is then empty.
            var meshes = GetMeshes(metadata.RequestId).ToArray();
            // Clearing empties the list but leaves its dictionary entry in place, so the next
            // batch under this request id reuses the same list.
            GetMeshes(metadata.RequestId).Clear();
            _viewportController.SetItemMaterials(metadata, tessellationId, meshes);
        }

        void OnTessellationRemoved(CallbackMetadata metadata, VgsId tessellationId)
        {
            _viewportController.ClearItemMaterials(metadata, tessellationId);
        }

        void OnProjectChanged(CallbackMetadata metadata)
        {
        }

        /// <summary>
        /// Returns the list for the request id, creating an empty one on first use.
        /// ConcurrentDictionary.GetOrAdd stores only one list per key, even if the factory runs
        /// more than once under contention.
        /// </summary>
        IList<MeshPart> GetMeshes(Guid requestId)
        {
            return _viewportMeshes.GetOrAdd(requestId, _ => new List<MeshPart>());
        }
        #endregion
    }
}
