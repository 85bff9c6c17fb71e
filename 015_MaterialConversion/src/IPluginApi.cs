/*
 * Calls the plugin makes into its host: version queries, render-queue registration, event
 * subscription, tool callbacks, embedded data, logging, materials, scenes, multi-view and message
 * boxes. Most lookups here return nothing or a bool, and they deliver their data through a
 * callback argument, so results arrive inside the callback rather than as return values. The
 * MarshalAs attributes set one-byte boolean returns and UTF-16 strings for the members that cross
 * to native code. Event subscriptions take either a delegate container or a single delegate.
 */
using Eltador.Sollavex.Plugin.Api.Delegates;
using System;
using System.Runtime.InteropServices;
using size_t = System.UIntPtr;

namespace MaterialConversion {
    public interface IPluginApi {
        // VGS
        int GetSdkVersion();
        int GetCadVersion();
        int GetCadYear();

        /// <summary>
        /// I1 makes the return a one-byte boolean, the same form used by every MarshalAs-annotated
        /// bool method below. RegisterVgs also hands back the view pane id through its out
        /// parameter.
        /// </summary>
        [return: MarshalAs(UnmanagedType.I1)]
        bool RegisterVgs(Guid renderQueueId, out int renderQueueViewPaneId);

        [return: MarshalAs(UnmanagedType.I1)]
        bool IsRegisteredVgs(Guid renderQueueId);

        [return: MarshalAs(UnmanagedType.I1)]
        bool UnregisterVgs(Guid renderQueueId);

        [return: MarshalAs(UnmanagedType.I1)]
        bool UnregisterVgsForClosedQueue(Guid renderQueueId);
        /// <summary>
        /// Each Register...Events call here has an Unregister counterpart that takes no argument.
        /// </summary>
        void RegisterVgsEvents(VgsDelegateContainer delegates);
        void UnregisterVgsEvents();
        void RegisterOnDocumentEvent(DocumentEventCallback onDocumentEvent);
        void UnregisterOnDocumentEvent();
        void RegisterApplicationEvents(ApplicationDelegateContainer delegates);
        void UnregisterApplicationEvents();

        /// <summary>
        /// Delegates passed here are called later from native code, so they must stay referenced
        /// from managed code while registered.
        /// </summary>
        void RegisterGetToolIds(EnvironmentCallback getToolIds);
        void RegisterGetTool(GetToolDelegate getTool);
        void RegisterGetToolModes(ToolModeCallback getToolModes);
        void RegisterOnToolModeExecute(ModeChangedCallback onToolModeExecute);
        void RegisterOnToolExecute(ToolActivatedCallback onToolExecute);
        void ExecuteToolRefresh(Guid id);

        void ReadAllEmbeddedData(FileFormat tagType, DataCallback pushback);
        /// <summary>
        /// SizeParamIndex 3 names dataSize, which gives the byte count of data.
        /// </summary>
        void SetEmbeddedData(Guid id, FileFormat tagType, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 3)] byte[] data, size_t dataSize);
        void ClearEmbeddedData(Guid id, FileFormat tagType);

        void RegisterLogMethod(LoggingDelegates.LogMessageDelegate callback);
        void SetLogLevel(LogLevel level);

        void SetupInitialCamera();

        LiveSyncPauseState ShouldPauseLiveSync();

        SamplingQuality GetCurrentLayerType();

        void RegisterGetPaletteAddedMessage(PaletteAddedMessageDelegate getPalettAddedMessage);

        void PlaceAsset(AssetPlacement assetPlacement);
        void RegisterAssetEvents(AssetDelegateContainer assetDelegateContainer);
        void UnregisterAssetEvents();

        // Material
        void GetAllMaterials(EntryCallback receiveMaterialEntry);

        [return: MarshalAs(UnmanagedType.I1)]
        bool TryGetSollavexMaterialById(int id, MaterialCallback receiveMaterial);

        /// <summary>
        /// LPWStr sends the name as a null-terminated UTF-16 string.
        /// </summary>
        [return: MarshalAs(UnmanagedType.I1)]
        bool TryGetSollavexMaterialByName([MarshalAs(UnmanagedType.LPWStr)] string name, MaterialCallback receiveMaterial);

        [return: MarshalAs(UnmanagedType.I1)]
        bool TryGetEltadorMaterialById(int id, EltadorMaterialReceiver receiveMaterial);

        [return: MarshalAs(UnmanagedType.I1)]
        bool TryGetEltadorMaterialByName([MarshalAs(UnmanagedType.LPWStr)] string name, EltadorMaterialReceiver receiveMaterial);

        /// <summary>
        /// Takes both material representations together with their attached images.
        /// </summary>
        [return: MarshalAs(UnmanagedType.I1)]
        bool TryUpdateMaterial(IImageSource sollavexMaterial, EltadorMaterial eltadorMaterial, AttachedImages images);

        void RegisterMaterialEvents(ShutdownCallback onMaterialListChanged);
        void UnregisterMaterialEvents();

        // Scene
        void GetAllScenes(SceneCallback receiveScene);
        bool TryGetHeliodon(int sceneId, HeliodonCallback receiveHeliodon);
        void CreateSceneInteractively(GlmSharp.dmat4x3 sceneCamera);
        double GetPerspectiveDistance();
        void ActivateScene(int sceneId);

        // MultiView
        void RegisterMultiViewEvents(MultiViewStateChangedDelegate onMultiViewStateChanged);
        void UnregisterMultiViewEvents();

        // UI
        void ShowMessageBox([MarshalAs(UnmanagedType.LPWStr)] string title, [MarshalAs(UnmanagedType.LPWStr)] string body);
        /// <summary>
        /// Shares its signature with ShowMessageBox, sending title and body as UTF-16 strings.
        /// </summary>
        void ShowMessageBoxCritical([MarshalAs(UnmanagedType.LPWStr)] string title, [MarshalAs(UnmanagedType.LPWStr)] string body);
    }
}
