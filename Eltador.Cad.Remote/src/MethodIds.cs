/*
 * Gives each remote method a MethodId computed from its own property name, and keeps a reverse
 * table from id to name. The static constructor walks the public static properties by reflection,
 * passes each name to BaseMethodIds.ComputeMethodId, stores the result in the property and records
 * the pair in MethodNames. Callers such as RemoteAssetPlacementStrategy read the properties to tag
 * calls and handlers. TryGetMethodName serves the reverse table to the debug logger. Nothing is
 * assigned anywhere else, so each id depends only on how its property is spelled.
 */
using System.Reflection;

using Eltador.Remote;

namespace Eltador.Cad.Remote;

/// <summary>
/// The first touch of any member here, including a property read, runs the static constructor
/// first, so an id is never seen at its default value.
/// </summary>
public static class MethodIds {

    /// <summary>
    /// Field initializers run before the static constructor body, so this map already exists when
    /// the loop fills it. Afterwards it is only read, through TryGetMethodName.
    /// </summary>
    private static readonly Dictionary<MethodId, string> MethodNames = [];

    /// <summary>
    /// The exact spelling of each property name, underscores included, is the input to
    /// ComputeMethodId. Renaming a property therefore changes the id that calls and handlers are
    /// matched under.
    /// </summary>
    public static MethodId Application_Startup { get; private set; }

    public static MethodId Application_Shutdown { get; private set; }

    public static MethodId Cad_Initialize { get; private set; }

    public static MethodId Cad_Configuration_Initialize { get; private set; }

    public static MethodId Cad_License_ConfigureLicenseState { get; private set; }

    public static MethodId Cad_License_OpenEltadorStoreRequested { get; private set; }

    public static MethodId Cad_License_OpenUserAreaRequested { get; private set; }

    public static MethodId Cad_Environment_Initialize { get; private set; }

    public static MethodId Cad_Environment_SetEltadorVersion { get; private set; }

    public static MethodId Cad_Environment_GetHostAppUserModelId { get; private set; }

    public static MethodId Cad_Environment_SetHostAppUserModelId { get; private set; }

    public static MethodId Cad_Environment_AllowSetForegroundWindow { get; private set; }

    public static MethodId Cad_Environment_ActivateHostApplication { get; private set; }

    public static MethodId Cad_Environment_HostApplicationActivated { get; private set; }

    public static MethodId Cad_Environment_HostApplicationDeactivated { get; private set; }

    public static MethodId Cad_Environment_ExecuteNopInApiContext { get; private set; }

    public static MethodId Cad_Environment_BlockedApiAccessDetected { get; private set; }

    public static MethodId Cad_Environment_ApiAccessAvailable { get; private set; }

    public static MethodId Cad_Assets_Initialize { get; private set; }

    public static MethodId Cad_Assets_AssetPlaced { get; private set; }

    public static MethodId Cad_Assets_OpenAssetLibraryRequested { get; private set; }

    public static MethodId Cad_Assets_LinkAssetToFamilyRequested { get; private set; }

    /// <summary>
    /// RemoteAssetPlacementStrategy.Configure uses Initialize as the factory id that carries
    /// DisplayName and PlacementMode. It uses PlaceAsset both for proxy calls and for registering
    /// OnPlaceAssetAsync as the handler.
    /// </summary>
    public static MethodId Cad_AssetPlacementStrategy_Initialize { get; private set; }

    public static MethodId Cad_AssetPlacementStrategy_PlaceAsset { get; private set; }

    public static MethodId Cad_Sound_Initialize { get; private set; }

    public static MethodId Cad_Sound_SoundSourcePlacementRequested { get; private set; }

    public static MethodId Cad_SoundSourcePlacementStrategy_PlaceSoundSource { get; private set; }

    public static MethodId Cad_UploadManagement_OpenUploadManagementDialogRequested { get; private set; }

    public static MethodId Cad_Settings_OpenGeneralSettingsDialogRequested { get; private set; }

    public static MethodId Cad_FeedbackDialog_OpenFeedbackDialogRequested { get; private set; }

    public static MethodId Cad_AboutDialog_OpenAboutDialogRequested { get; private set; }

    public static MethodId Cad_RenderingSync_ExportAndStartLiveSync { get; private set; }

    public static MethodId Cad_RenderingSync_PreselectViewForNextStart { get; private set; }

    public static MethodId Cad_RenderingSync_SetGraphicsOverrideState { get; private set; }

    public static MethodId Cad_RenderingSync_StartRendererRequested { get; private set; }

    public static MethodId Cad_RenderingSync_OpenDocumentPanelRequested { get; private set; }

    public static MethodId Cad_RenderingSync_StopRenderingSync { get; private set; }

    public static MethodId Cad_RenderingSession_StopLiveSync { get; private set; }

    public static MethodId Cad_RenderingSession_ExportViewport { get; private set; }

    public static MethodId Cad_RenderingSession_ExportDocument { get; private set; }

    public static MethodId Cad_RenderingSession_ExportView { get; private set; }

    public static MethodId Cad_RenderingSession_SetReportedView { get; private set; }

    public static MethodId Cad_RenderingSession_SetCaptureState { get; private set; }

    public static MethodId Cad_RenderingSession_SetLiveUpdatesRestriction { get; private set; }

    public static MethodId Cad_RenderingSession_OverwriteMaterial { get; private set; }

    public static MethodId Cad_RenderingSession_ExecuteAssetOperations { get; private set; }

    public static MethodId Cad_RenderingSession_GetAllBimElements { get; private set; }

    public static MethodId Cad_LiveViewport_InitializeContext { get; private set; }

    public static MethodId Cad_LiveViewport_StartExport { get; private set; }

    public static MethodId Cad_LiveViewport_SetWorld { get; private set; }

    public static MethodId Cad_LiveViewport_FinishExport { get; private set; }

    public static MethodId Cad_LiveViewport_SetCamera { get; private set; }

    public static MethodId Cad_LiveViewport_SetCameraSyncState { get; private set; }

    public static MethodId Cad_LiveViewport_SetSunPosition { get; private set; }

    public static MethodId Cad_LiveViewport_SetGlobalSectionPlanes { get; private set; }

    public static MethodId Cad_LiveViewport_SetViewportResolution { get; private set; }

    public static MethodId Cad_LiveViewport_CaptureCurrentViewport { get; private set; }

    public static MethodId Cad_LiveViewport_SetBimTrackIssueTransformation { get; private set; }

    public static MethodId Cad_LiveViewport_SetAreLiveUpdatesRequested { get; private set; }

    public static MethodId Cad_LiveViewport_SetAreLiveUpdatesBlockedByCad { get; private set; }

    public static MethodId Cad_FlatWorldHandle_GetWorldSnapshot { get; private set; }

    public static MethodId Cad_FlatWorldHandle_GetWorldDeltaFrom { get; private set; }

    public static MethodId Cad_FlatWorldHandle_PickBestMatch { get; private set; }

    /// <summary>
    /// Unlike its neighbours this name has no Cad_ prefix; its id is computed from
    /// "Progress_Report" exactly as written.
    /// </summary>
    public static MethodId Progress_Report { get; private set; }

    public static MethodId Cad_BimElement_Initialize { get; private set; }

    public static MethodId Cad_BimElement_GetAllInfo { get; private set; }

    public static MethodId Cad_Documents_Initialize { get; private set; }

    public static MethodId Cad_Documents_ActiveDocumentChanged { get; private set; }

    public static MethodId Cad_Documents_DocumentOpened { get; private set; }

    public static MethodId Cad_Documents_DocumentClosed { get; private set; }

    public static MethodId Cad_Documents_DocumentRenamed { get; private set; }

    public static MethodId Cad_Documents_DocumentAccessChanged { get; private set; }

    public static MethodId Cad_Document_Initialize { get; private set; }

    public static MethodId Cad_EmbeddedData_Initialize { get; private set; }

    public static MethodId Cad_EmbeddedDataObjects_InitializeDocument { get; private set; }

    public static MethodId Cad_EmbeddedDataObjects_ExecuteOperations { get; private set; }

    public static MethodId Cad_EmbeddedDataObjects_DataObjectsModified { get; private set; }

    public static MethodId Cad_Views_GetAllViews { get; private set; }

    public static MethodId Cad_Views_CanCreateView { get; private set; }

    public static MethodId Cad_Views_CreateView { get; private set; }

    public static MethodId Cad_Views_ValidateViewName { get; private set; }

    public static MethodId Cad_Views_ViewAdded { get; private set; }

    public static MethodId Cad_Views_ViewRemoved { get; private set; }

    public static MethodId Cad_Views_ViewChanged { get; private set; }

    public static MethodId Cad_Views_OpenViewPanelRequested { get; private set; }

    public static MethodId Cad_View_Initialize { get; private set; }

    public static MethodId Cad_View_GetLockedProperties { get; private set; }

    public static MethodId Cad_View_Set { get; private set; }

    public static MethodId Cad_View_GetCamera { get; private set; }

    public static MethodId Cad_View_GetSunPosition { get; private set; }

    public static MethodId Cad_View_GetViewSectionPlanes { get; private set; }

    public static MethodId Cad_View_ExportWorld { get; private set; }

    public static MethodId Cad_StoredRenderings_StoreScreenshot { get; private set; }

    public static MethodId Cad_StoredRenderings_TakeScreenshotRequested { get; private set; }

    public static MethodId Cad_Materials_Initialize { get; private set; }

    public static MethodId Cad_Materials_GetAllMaterials { get; private set; }

    public static MethodId Cad_Materials_ImportMaterial { get; private set; }

    public static MethodId Cad_Materials_SanitizeMaterialName { get; private set; }

    public static MethodId Cad_Materials_ValidateMaterialName { get; private set; }

    public static MethodId Cad_Materials_GetAppearanceGroup { get; private set; }

    public static MethodId Cad_Materials_SelectMaterial { get; private set; }

    public static MethodId Cad_Materials_MaterialAdded { get; private set; }

    public static MethodId Cad_Materials_MaterialRemoved { get; private set; }

    public static MethodId Cad_Materials_MaterialChanged { get; private set; }

    public static MethodId Cad_Materials_SelectedMaterialChanged { get; private set; }

    public static MethodId Cad_Materials_OpenMaterialEditorRequested { get; private set; }

    public static MethodId Cad_Materials_OpenMaterialLibraryRequested { get; private set; }

    public static MethodId Cad_Material_Initialize { get; private set; }

    public static MethodId Cad_Material_Read { get; private set; }

    public static MethodId Cad_Material_Write { get; private set; }

    public static MethodId Cad_ExportProgress_ReportProgress { get; private set; }

    public static MethodId Cad_SiteLocations_Initialize { get; private set; }

    public static MethodId Cad_SiteLocations_GetSiteLocation { get; private set; }

    public static MethodId Cad_CustomObjects_OpenCustomObjectsDialogRequested { get; private set; }

    public static MethodId Cad_CustomObjects_SelectedObjectChanged { get; private set; }

    /// <summary>
    /// This name differs from Cad_CustomObjects_SaveNativeObjectAsExternalDocument further down
    /// only by the Requested suffix. The two different strings give ComputeMethodId two different
    /// inputs.
    /// </summary>
    public static MethodId Cad_CustomObjects_SaveNativeObjectAsExternalDocumentRequested { get; private set; }

    public static MethodId Cad_CustomObjects_PlaceNewObject { get; private set; }

    public static MethodId Cad_CustomObjects_SetPreviewOfSelectedObject { get; private set; }

    public static MethodId Cad_CustomObjects_WriteSelectedObject { get; private set; }

    public static MethodId Cad_CustomObjects_EnterEditTool { get; private set; }

    public static MethodId Cad_CustomObjects_SaveNativeObjectAsExternalDocument { get; private set; }


    /// <summary>
    /// Runs once per process before any member is used. It is the only place where the private
    /// setters are called.
    /// </summary>
    static MethodIds() {
        // GetProperties returns every public static property, not just MethodId ones. Any property
        // added here must therefore be of type MethodId with a setter, or SetValue throws and the
        // type fails to initialize. The order reflection returns does not matter, because each id
        // depends on its name alone.
        foreach (var field in typeof(MethodIds).GetProperties(BindingFlags.Static | BindingFlags.Public)) {
            // Only the name goes in, so the same name yields the same id on every run.
            var id = BaseMethodIds.ComputeMethodId(field.Name);
            // A null target is passed because the property is static. PropertyInfo.SetValue
            // reaches the private setter.
            field.SetValue(null, id);
            // Dictionary.Add throws on a duplicate key. If two names ever computed the same id,
            // this constructor would throw and every later access to MethodIds would fail with a
            // TypeInitializationException.
            MethodNames.Add(id, field.Name);
        }
    }

    /// <summary>
    /// Returns false and a null name for ids not defined here. CadCommunicationDebugLogger tries
    /// BaseMethodIds before this method and falls back to ToString when both miss.
    /// </summary>
    public static bool TryGetMethodName(MethodId methodId, out string name) {
        return MethodNames.TryGetValue(methodId, out name);
    }

}
