/*
 * Wraps another IHostApi so that every member call is handed to an ICadDispatcher as a lambda and
 * run through its Invoke method. The class comment says this puts the call on the host's thread.
 * Each method builds a lambda that calls the same member on the inner API with the same arguments,
 * and returns whatever Invoke returns. A lambda cannot capture an out parameter, so members with
 * out parameters pass the result through a captured local and copy it out after Invoke returns.
 * Callbacks and delegate containers are forwarded unwrapped, so only the registration call goes
 * through the dispatcher.
 */
using System;
using Eltador.Sollavex.Plugin.Api.Delegates;
using Eltador.Sollavex.Plugin.Api.Marshaling;

using ApplicationDelegateContainer = Eltador.Sollavex.Plugin.Api.Marshaling.Delegates.ApplicationDelegateContainer;
using VgsDelegateContainer = Eltador.Sollavex.Plugin.Api.Marshaling.Delegates.VgsDelegateContainer;
using ViewData = Eltador.Sollavex.Plugin.Models.ViewData;
using nuint = System.UIntPtr;

namespace Eltador.Sollavex.Plugin.Api
{
    /// <summary>
    /// The host API as the container hands it out: every call to the native host goes through the
    /// CAD dispatcher, so it runs on the host's thread.
    /// </summary>
    public class DispatchedHostApi : IHostApi
    {
        /// <summary>
        /// Inner implementation that does the real work. Every member of this class calls it only
        /// from inside a lambda given to the dispatcher, never directly.
        /// </summary>
        private readonly IHostApi _hostApi;
        /// <summary>
        /// Dispatcher that runs each forwarded call. It is used with both value-returning and void
        /// lambdas, so it offers Invoke in both shapes.
        /// </summary>
        private readonly ICadDispatcher _cadDispatcher;

        /// <summary>
        /// Both references are stored without a null check. A null argument is therefore only
        /// noticed at the first forwarded call, when Invoke or the lambda dereferences it.
        /// </summary>
        public DispatchedHostApi(IHostApi hostApi, ICadDispatcher cadDispatcher)
        {
            _hostApi = hostApi;
            _cadDispatcher = cadDispatcher;
        }

        /// <summary>
        /// The version queries pass a value-returning lambda, so the int from the inner API comes
        /// back as the result of Invoke. Every member below that returns a value follows the same
        /// pattern.
        /// </summary>
        public int GetSdkVersion()
        {
            return _cadDispatcher.Invoke(() => _hostApi.GetSdkVersion());
        }

        public int GetCadVersion()
        {
            return _cadDispatcher.Invoke(() => _hostApi.GetCadVersion());
        }

        public int GetCadYear()
        {
            return _cadDispatcher.Invoke(() => _hostApi.GetCadYear());
        }

        /// <summary>
        /// The lambda captures the container and passes on that same reference. This class does not
        /// wrap its delegates, so the thread that later calls them depends only on the inner API.
        /// </summary>
        public void RegisterLocalization(LocalizationStringsDelegateContainer localizationStringsDelegateContainer)
        {
            _cadDispatcher.Invoke(() => _hostApi.RegisterLocalization(localizationStringsDelegateContainer));
        }

        public void UnregisterLocalization()
        {
            _cadDispatcher.Invoke(() => _hostApi.UnregisterLocalization());
        }

        /// <summary>
        /// This is the out-parameter pattern. C# forbids using an out parameter inside a lambda, so
        /// the pane id travels through a local that the lambda captures instead.
        /// </summary>
        public bool RegisterVgs(Guid renderQueueId, out int renderQueueViewPaneId, VgsDelegateContainer delegates, VgsVersion version)
        {
            // The local is initialised because the compiler cannot tell that the lambda runs. It
            // must be definitely assigned before it is read after Invoke.
            int renderQueueViewPaneIdResult = default;
            // While the dispatcher runs the lambda, the inner call writes the pane id into the
            // captured local. The bool it returns is passed back through Invoke.
            var result = _cadDispatcher.Invoke(() => _hostApi.RegisterVgs(renderQueueId, out renderQueueViewPaneIdResult, delegates, version));
            // The copy is made only after Invoke returns. If the dispatcher had not run the lambda
            // by then, the caller would receive 0 instead of the pane id written by the inner
            // call.
            renderQueueViewPaneId = renderQueueViewPaneIdResult;
            return result;
        }

        public bool IsRegisteredVgs(Guid renderQueueId)
        {
            return _cadDispatcher.Invoke(() => _hostApi.IsRegisteredVgs(renderQueueId));
        }

        public bool UnregisterVgs(Guid renderQueueId)
        {
            return _cadDispatcher.Invoke(() => _hostApi.UnregisterVgs(renderQueueId));
        }

        public bool UnregisterVgsForClosedQueue(Guid renderQueueId)
        {
            return _cadDispatcher.Invoke(() => _hostApi.UnregisterVgsForClosedQueue(renderQueueId));
        }

        public VgsVersion UpgradeVgsVersion()
        {
            return _cadDispatcher.Invoke(() => _hostApi.UpgradeVgsVersion());
        }

        /// <summary>
        /// Register and its matching Unregister member are two separate dispatched calls. This
        /// class keeps no record of what is registered, so pairing them is left to the caller.
        /// </summary>
        public void RegisterOnDocumentEvent(OnDocumentEvent onDocumentEvent)
        {
            _cadDispatcher.Invoke(() => _hostApi.RegisterOnDocumentEvent(onDocumentEvent));
        }

        public void UnregisterOnDocumentEvent()
        {
            _cadDispatcher.Invoke(() => _hostApi.UnregisterOnDocumentEvent());
        }

        /// <summary>
        /// Nothing is returned here. Results reach the caller only through receiveDocument, which
        /// is passed on without wrapping.
        /// </summary>
        public void GetAllDocuments(ReceiveDocument receiveDocument)
        {
            _cadDispatcher.Invoke(() => _hostApi.GetAllDocuments(receiveDocument));
        }

        public void RegisterApplicationEvents(ApplicationDelegateContainer delegates)
        {
            _cadDispatcher.Invoke(() => _hostApi.RegisterApplicationEvents(delegates));
        }

        public void UnregisterApplicationEvents()
        {
            _cadDispatcher.Invoke(() => _hostApi.UnregisterApplicationEvents());
        }

        public void RegisterGetToolIds(GetToolIds getToolIds)
        {
            _cadDispatcher.Invoke(() => _hostApi.RegisterGetToolIds(getToolIds));
        }

        public void RegisterGetTool(GetTool getTool)
        {
            _cadDispatcher.Invoke(() => _hostApi.RegisterGetTool(getTool));
        }

        public void RegisterGetToolModes(GetToolModes getToolModes)
        {
            _cadDispatcher.Invoke(() => _hostApi.RegisterGetToolModes(getToolModes));
        }

        public void RegisterOnToolModeExecute(OnToolModeExecute onToolModeExecute)
        {
            _cadDispatcher.Invoke(() => _hostApi.RegisterOnToolModeExecute(onToolModeExecute));
        }

        public void RegisterOnToolExecute(OnToolExecute onToolExecute)
        {
            _cadDispatcher.Invoke(() => _hostApi.RegisterOnToolExecute(onToolExecute));
        }

        public void ExecuteToolRefresh(Guid id)
        {
            _cadDispatcher.Invoke(() => _hostApi.ExecuteToolRefresh(id));
        }

        /// <summary>
        /// tagType and the callback are forwarded as given. Entries reach the caller only through
        /// receiveEmbeddedDataEntry, not through a return value.
        /// </summary>
        public void ReadAllEmbeddedDataEntries(EltadorDataTagTypes tagType, ReceiveEmbeddedDataEntry receiveEmbeddedDataEntry)
        {
            _cadDispatcher.Invoke(() => _hostApi.ReadAllEmbeddedDataEntries(tagType, receiveEmbeddedDataEntry));
        }

        public void ReadLocalEmbeddedData(Guid objectId, ReceiveEmbeddedData receiveEmbeddedData)
        {
            _cadDispatcher.Invoke(() => _hostApi.ReadLocalEmbeddedData(objectId, receiveEmbeddedData));
        }

        public void ReadSharedEmbeddedData(Guid objectId, ReceiveEmbeddedData receiveEmbeddedData)
        {
            _cadDispatcher.Invoke(() => _hostApi.ReadSharedEmbeddedData(objectId, receiveEmbeddedData));
        }

        public void DeleteEmbeddedData(Guid objectId)
        {
            _cadDispatcher.Invoke(() => _hostApi.DeleteEmbeddedData(objectId));
        }

        /// <summary>
        /// The array reference and dataSize are captured and forwarded as given. This class neither
        /// copies the bytes nor compares dataSize with data.Length, and the two Shared variants
        /// below behave the same way.
        /// </summary>
        public void CreateLocalEmbeddedData(DataObjectIdentifier dataObjectIdentifier, byte[] data, nuint dataSize)
        {
            _cadDispatcher.Invoke(() => _hostApi.CreateLocalEmbeddedData(dataObjectIdentifier, data, dataSize));
        }

        public void CreateSharedEmbeddedData(DataObjectEntry dataObjectEntry, byte[] data, nuint dataSize)
        {
            _cadDispatcher.Invoke(() => _hostApi.CreateSharedEmbeddedData(dataObjectEntry, data, dataSize));
        }

        public void ModifySharedEmbeddedData(DataObjectEntry dataObjectEntry, byte[] data, nuint dataSize)
        {
            _cadDispatcher.Invoke(() => _hostApi.ModifySharedEmbeddedData(dataObjectEntry, data, dataSize));
        }

        /// <summary>
        /// The log callback is registered through the dispatcher like any other. Calls that the
        /// inner API later makes to it are not routed through the dispatcher by this class.
        /// </summary>
        public void RegisterLogMethod(HostApiLog.LogMethod callback)
        {
            _cadDispatcher.Invoke(() => _hostApi.RegisterLogMethod(callback));
        }

        public void SetLogLevel(LogLevel level)
        {
            _cadDispatcher.Invoke(() => _hostApi.SetLogLevel(level));
        }

        public void SetupInitialCamera()
        {
            _cadDispatcher.Invoke(() => _hostApi.SetupInitialCamera());
        }

        /// <summary>
        /// The pause reason comes from the inner API and is returned without any interpretation
        /// here.
        /// </summary>
        public LiveSyncPauseReason ShouldPauseLiveSync()
        {
            return _cadDispatcher.Invoke(() => _hostApi.ShouldPauseLiveSync());
        }

        public void PlaceAsset(PlaceableAsset placeableAsset, string parametricOptionsData)
        {
            _cadDispatcher.Invoke(() => _hostApi.PlaceAsset(placeableAsset, parametricOptionsData));
        }

        /// <summary>
        /// The transform, scaling data and options string are forwarded unchanged. The
        /// AssetApiOperationResult is returned exactly as Invoke hands it back, and ModifyAsset and
        /// DeleteAsset follow the same pattern.
        /// </summary>
        public AssetApiOperationResult CreateAsset(PlaceableAsset placeableAsset, GlmSharp.dmat4 transform, AssetScalingData scalingData, string parametricOptionsData)
        {
            return _cadDispatcher.Invoke(() => _hostApi.CreateAsset(placeableAsset, transform, scalingData, parametricOptionsData));
        }

        public AssetApiOperationResult ModifyAsset(Guid objectId, GlmSharp.dmat4 transform, AssetScalingData scalingData, string parametricOptionsData)
        {
            return _cadDispatcher.Invoke(() => _hostApi.ModifyAsset(objectId, transform, scalingData, parametricOptionsData));
        }

        public AssetApiOperationResult DeleteAsset(Guid objectId)
        {
            return _cadDispatcher.Invoke(() => _hostApi.DeleteAsset(objectId));
        }

        /// <summary>
        /// This uses the same out-parameter pattern as RegisterVgs, but the inner call returns
        /// nothing. Invoke is used in its void form, and only the captured transform carries data
        /// back.
        /// </summary>
        public void GetTransform(Guid objectId, out GlmSharp.dmat4 transform)
        {
            // The default value is only there for definite assignment. The caller sees whatever
            // the inner call wrote once Invoke has returned.
            GlmSharp.dmat4 transformResult = default;
            _cadDispatcher.Invoke(() => _hostApi.GetTransform(objectId, out transformResult));
            transform = transformResult;
        }

        public void ResetObject(Guid objectId)
        {
            _cadDispatcher.Invoke(() => _hostApi.ResetObject(objectId));
        }

        public Guid GetFirstObjectInHierarchy(Guid objectId)
        {
            return _cadDispatcher.Invoke(() => _hostApi.GetFirstObjectInHierarchy(objectId));
        }

        public void RegisterAssetEvents(AssetDelegateContainer assetDelegateContainer)
        {
            _cadDispatcher.Invoke(() => _hostApi.RegisterAssetEvents(assetDelegateContainer));
        }

        public void UnregisterAssetEvents()
        {
            _cadDispatcher.Invoke(() => _hostApi.UnregisterAssetEvents());
        }

        /// <summary>
        /// fromExternalDocument is passed through as it is. Material entries reach the caller only
        /// through receiveMaterialEntry.
        /// </summary>
        public void GetAllMaterials(bool fromExternalDocument, ReceiveMaterialEntry receiveMaterialEntry)
        {
            _cadDispatcher.Invoke(() => _hostApi.GetAllMaterials(fromExternalDocument, receiveMaterialEntry));
        }

        /// <summary>
        /// The bool result and any calls to receiveMaterial both come from the inner API. This
        /// class adds nothing when the result is false.
        /// </summary>
        public bool TryGetSollavexMaterialById(int id, ReceiveSollavexMaterial receiveMaterial)
        {
            return _cadDispatcher.Invoke(() => _hostApi.TryGetSollavexMaterialById(id, receiveMaterial));
        }

        public bool TryGetEltadorMaterialById(int id, ReceiveEltadorMaterial receiveMaterial)
        {
            return _cadDispatcher.Invoke(() => _hostApi.TryGetEltadorMaterialById(id, receiveMaterial));
        }

        public bool TryUpdateMaterial(NativeMaterial nativeMaterial, EltadorMaterial eltadorMaterial, MaterialAttachedImages images)
        {
            return _cadDispatcher.Invoke(() => _hostApi.TryUpdateMaterial(nativeMaterial, eltadorMaterial, images));
        }

        public bool TryCreateMaterial(NativeMaterial nativeMaterial, EltadorMaterial eltadorMaterial, MaterialAttachedImages images, ReceiveMaterialEntry receiveMaterialEntry)
        {
            return _cadDispatcher.Invoke(() => _hostApi.TryCreateMaterial(nativeMaterial, eltadorMaterial, images, receiveMaterialEntry));
        }

        public NameValidationResult ValidateName(string name)
        {
            return _cadDispatcher.Invoke(() => _hostApi.ValidateName(name));
        }

        public void RegisterMaterialEvents(MaterialDelegateContainer delegates)
        {
            _cadDispatcher.Invoke(() => _hostApi.RegisterMaterialEvents(delegates));
        }

        public void UnregisterMaterialEvents()
        {
            _cadDispatcher.Invoke(() => _hostApi.UnregisterMaterialEvents());
        }

        public void RegisterViewEvents(ParameterlessEventHandler onViewListChanged)
        {
            _cadDispatcher.Invoke(() => _hostApi.RegisterViewEvents(onViewListChanged));
        }

        public void UnregisterViewEvents()
        {
            _cadDispatcher.Invoke(() => _hostApi.UnregisterViewEvents());
        }

        public void GetAllViews(ReceiveView receiveView)
        {
            _cadDispatcher.Invoke(() => _hostApi.GetAllViews(receiveView));
        }

        /// <summary>
        /// This is the out-parameter pattern again. The ViewData written by the inner call reaches
        /// the caller only through viewDataResult, copied once Invoke has returned together with
        /// the bool.
        /// </summary>
        public bool TryGetViewData(int viewId, out ViewData viewData)
        {
            ViewData viewDataResult = default;
            var result = _cadDispatcher.Invoke(() => _hostApi.TryGetViewData(viewId, out viewDataResult));
            viewData = viewDataResult;
            return result;
        }

        public bool TryGetHeliodon(int viewId, ReceiveHeliodon receiveHeliodon)
        {
            return _cadDispatcher.Invoke(() => _hostApi.TryGetHeliodon(viewId, receiveHeliodon));
        }

        /// <summary>
        /// This gives the caller no result. TryRenameView and TryUpdateViewCamera, by contrast,
        /// pass back the inner bool.
        /// </summary>
        public void CreateView(string name, ViewData viewData)
        {
            _cadDispatcher.Invoke(() => _hostApi.CreateView(name, viewData));
        }

        public bool TryRenameView(int viewId, string viewName)
        {
            return _cadDispatcher.Invoke(() => _hostApi.TryRenameView(viewId, viewName));
        }

        public bool TryUpdateViewCamera(int viewId, ViewData viewData)
        {
            return _cadDispatcher.Invoke(() => _hostApi.TryUpdateViewCamera(viewId, viewData));
        }

        public double GetPerspectiveDistance()
        {
            return _cadDispatcher.Invoke(() => _hostApi.GetPerspectiveDistance());
        }

        public void ActivateView(int viewId)
        {
            _cadDispatcher.Invoke(() => _hostApi.ActivateView(viewId));
        }

        public void RegisterMultiViewEvents(MultiViewStateEventHandler onMultiViewStateChanged)
        {
            _cadDispatcher.Invoke(() => _hostApi.RegisterMultiViewEvents(onMultiViewStateChanged));
        }

        public void UnregisterMultiViewEvents()
        {
            _cadDispatcher.Invoke(() => _hostApi.UnregisterMultiViewEvents());
        }

        /// <summary>
        /// Message boxes are dispatched like every other call. How long Invoke takes to return
        /// depends on the dispatcher and the inner API, not on this class.
        /// </summary>
        public void ShowMessageBox(string title, string body)
        {
            _cadDispatcher.Invoke(() => _hostApi.ShowMessageBox(title, body));
        }

        public void ShowMessageBoxCritical(string title, string body)
        {
            _cadDispatcher.Invoke(() => _hostApi.ShowMessageBoxCritical(title, body));
        }

        /// <summary>
        /// The answer to the question comes back as the bool that Invoke returns.
        /// </summary>
        public bool ShowMessageBoxQuestion(string title, string body)
        {
            return _cadDispatcher.Invoke(() => _hostApi.ShowMessageBoxQuestion(title, body));
        }

        /// <summary>
        /// The handle from the inner API is returned unchanged and never inspected here.
        /// RestoreAndDeleteView likewise passes any handle straight through.
        /// </summary>
        public IntPtr CreateCurrentView()
        {
            return _cadDispatcher.Invoke(() => _hostApi.CreateCurrentView());
        }

        public void RestoreAndDeleteView(IntPtr viewHandle)
        {
            _cadDispatcher.Invoke(() => _hostApi.RestoreAndDeleteView(viewHandle));
        }

        /// <summary>
        /// The whole inner call runs inside one dispatched Invoke, including whatever it does with
        /// undoableCallback. The callback itself is not wrapped a second time.
        /// </summary>
        public void ExecuteInUndoScope(string undoName, UndoableCallback undoableCallback)
        {
            _cadDispatcher.Invoke(() => _hostApi.ExecuteInUndoScope(undoName, undoableCallback));
        }

        /// <summary>
        /// This uses the same out-parameter pattern as TryGetViewData. A GeoLocation is copied out
        /// after Invoke alongside the bool.
        /// </summary>
        public bool TryGetGeoLocation(out GeoLocation siteLocation)
        {
            GeoLocation siteLocationResult = default;
            var result = _cadDispatcher.Invoke(() => _hostApi.TryGetGeoLocation(out siteLocationResult));
            siteLocation = siteLocationResult;
            return result;
        }

        public double GetLowestElevation()
        {
            return _cadDispatcher.Invoke(() => _hostApi.GetLowestElevation());
        }

        /// <summary>
        /// This works like GetTransform. The inner call is void, so the captured local is the only
        /// way the layer gets back to the caller.
        /// </summary>
        public void GetActiveLayer(out Layer layer)
        {
            Layer layerResult = default;
            _cadDispatcher.Invoke(() => _hostApi.GetActiveLayer(out layerResult));
            layer = layerResult;
        }

        /// <summary>
        /// Layers arrive only through receiveLayer. The callback is forwarded unwrapped, as the
        /// other receivers are.
        /// </summary>
        public void GetAllLayers(ReceiveLayer receiveLayer)
        {
            _cadDispatcher.Invoke(() => _hostApi.GetAllLayers(receiveLayer));
        }

        public void RegisterLayerEvents(LayerDelegateContainer delegates)
        {
            _cadDispatcher.Invoke(() => _hostApi.RegisterLayerEvents(delegates));
        }

        /// <summary>
        /// This is the last forwarder. Like every Unregister member it takes no arguments, so it
        /// relies on the inner API to know what was registered.
        /// </summary>
        public void UnregisterLayerEvents()
        {
            _cadDispatcher.Invoke(() => _hostApi.UnregisterLayerEvents());
        }
    }
}
