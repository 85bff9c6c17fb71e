/*
 * Defines the managed surface of the host's plug-in API: environment and UI setup, view and
 * navigator access, element export and queries, asset placement, project-stored data, versioning
 * and materials. Most members report success through a HostApiErrCode rather than by throwing.
 * Results come back through out or ref parameters, or through HostApi delegates the host invokes.
 * Several lookups come in pairs: a count method yields the size that an array-filling method then
 * takes.
 */
using System.Runtime.InteropServices.Marshalling;

using Eltador.Archicad.ArchicadApi.Exceptions;
using Eltador.Archicad.ArchicadApi.Materials;
using Eltador.Archicad.ArchicadApi.Materials.Colors;
using Eltador.Archicad.ArchicadApi.Materials.Textures;
using Eltador.Archicad.ArchicadApi.Project;
using Eltador.Marshaling;

using Guid = System.Guid;

namespace Eltador.Archicad.ArchicadApi;

public interface IHostApi
{
    #region ACWAPI_Environment

    /// <summary>
    /// Hands the host the shutdown and menu delegates and returns a native-sized handle instead of
    /// an error code.
    /// </summary>
    nint InitializeHostEnvironment(
        HostApi.ShutdownMethod shutdown,
        HostApi.MenuMethod menu
    );

    #endregion

    HostApiErrCode InitializeUi();
    /// <summary>
    /// With the defaults this shows a warning box titled Eltador with an empty headline; the
    /// returned ButtonIndex identifies the button that was chosen.
    /// </summary>
    ACWAPI_MessageBox.ButtonIndex ACWAPI_ShowSimpleMessageBox(
        string text,
        string headline = "",
        string title = "Eltador",
        ACWAPI_MessageBox.Type messageType = ACWAPI_MessageBox.Type.MESSAGE_BOX_TYPE_WARNING
    );

    #region ACWAPI_Automate

    HostApiErrCode ACWAPI_Automate_GoToView(in Guid guid);

    /// <summary>
    /// Switches the host's 3D window to the navigator view with this name.
    /// </summary>
    HostApiErrCode ACWAPI_ExecuteViewChange(string viewName);

    #endregion

    #region ACWAPI_Notify

    HostApiErrCode ACWAPI_Notify_CatchProjectEvent(
        API_NotifyEventID eventTypes,
        HostApi.ProjectEventHandlerMethod handlerProc
    );

    /// <summary>
    /// Works like the project-event registration, but is also scoped to the navigator map given by
    /// mapId.
    /// </summary>
    HostApiErrCode ACWAPI_Notify_CatchViewEvent(
        API_NotifyViewEventID eventTypes,
        API_NavigatorMapID mapId,
        HostApi.ViewEventHandlerMethod handlerProc
    );

    #endregion

    #region Environment

    /// <summary>
    /// Unlike its neighbours, it returns the project data directly, so there is no error code to
    /// check.
    /// </summary>
    ProjectParams ACWAPI_Environment_Project();

    HostApiErrCode ACWAPI_Environment_Change3DProjectionSets(
        in ProjectionInfoParams projection3DInfo,
        bool switchOnlyAxonoOrPersp
    );

    /// <summary>
    /// This fills the same ProjectionInfoParams that Change3DProjectionSets takes, so settings can
    /// be read, edited and written back.
    /// </summary>
    HostApiErrCode ACWAPI_Environment_Get3DProjectionSets(
        out ProjectionInfoParams projection3DInfo
    );

    public HostApiErrCode ACWAPI_Environment_GetPlaceSets(out API_PlaceInfo placeInfo);

    /// <summary>
    /// Fills the same SunAngleSettings type that PerspectiveParams embeds.
    /// </summary>
    public HostApiErrCode ACWAPI_Environment_GetSunAngleSets(out SunAngleSettings sunAngleSettings);

    public HostApiErrCode ACWAPI_Environment_Get3DWindowSets(out API_3DWindowInfo windowInfo);

    #endregion

    #region ACWAPI_IO

    /// <summary>
    /// These four calls address an item by a resource id plus an index within that resource; menu
    /// items use an int index and toolbar items a short.
    /// </summary>
    public HostApiErrCode ACWAPI_IO_SetMenuItemFlags(
        short menuResId,
        int itemIndex,
        API_MenuItemFlags itemFlags
    );

    public HostApiErrCode ACWAPI_IO_SetMenuItemText(
        short menuResId,
        int itemIndex,
        string text
    );

    public HostApiErrCode ACWAPI_IO_SetToolBarItemIsEnabled(
        short toolBarResId,
        short itemIndex,
        bool isEnabled
    );

    public HostApiErrCode ACWAPI_IO_SetToolBarItemIsChecked(
        short toolBarResId,
        short itemIndex,
        bool isChecked
    );

    #endregion

    #region ACWAPI_Navigator

    /// <summary>
    /// The parent is passed by ref, so the caller's own struct is what the host fills in.
    /// </summary>
    HostApiErrCode ACWAPI_Navigator_GetNavigatorParentItem(
        in Guid guid,
        ref API_NavigatorItem parent
    );

    /// <summary>
    /// The count returned here is the numberOfChildren that
    /// ACWAPI_Navigator_GetNavigatorChildrenItems expects. Query it first so the children array can
    /// be sized.
    /// </summary>
    HostApiErrCode ACWAPI_Navigator_GetNavigatorChildNum(
        in API_NavigatorItem parent,
        out int num
    );

    /// <summary>
    /// children is passed by ref, so the implementation may replace the array instance and not just
    /// fill it.
    /// </summary>
    HostApiErrCode ACWAPI_Navigator_GetNavigatorChildrenItems(
        in API_NavigatorItem item,
        int numberOfChildren,
        ref API_NavigatorItem[] children
    );

    HostApiErrCode ACWAPI_Navigator_GetNavigatorItem(
        in Guid guid,
        ref API_NavigatorItem navigatorItem
    );

    HostApiErrCode ACWAPI_Navigator_GetNavigatorView(
        in API_NavigatorItem navigatorItem,
        ref API_NavigatorView navigatorView
    );

    HostApiErrCode ACWAPI_Navigator_GetNavigatorSet(ref API_NavigatorSet navigatorSet, nint index);

    HostApiErrCode ACWAPI_Navigator_NewNavigatorView(
        ref API_NavigatorItem navigatorItem,
        ref API_NavigatorView navigatorView,
        Guid[] parentAndChildGuids
    );

    HostApiErrCode ACWAPI_Navigator_DeleteNavigatorView(
        in Guid viewId
    );

    HostApiErrCode ACWAPI_Navigator_ChangeNavigatorItem(
        ref API_NavigatorItem navigatorItem
    );

    /// <summary>
    /// numberOfItems is meant to come from ACWAPI_Navigator_SearchNavigatorItemNum called with the
    /// same search item.
    /// </summary>
    HostApiErrCode ACWAPI_Navigator_SearchNavigatorItem(
        in API_NavigatorItem item,
        int numberOfItems,
        ref API_NavigatorItem[] items
    );

    HostApiErrCode ACWAPI_Navigator_SearchNavigatorItemNum(
        in API_NavigatorItem item,
        out int numberOfItems
    );

    HostApiErrCode ACWAPI_Navigator_SetNavigatorItemPosition(
        in Guid source,
        in Guid parent,
        in Guid child
    );

    #endregion

    #region ACWAPI_ModelSight

    /// <summary>
    /// Pinning reports an error code, but unpinning returns nothing, so a failed unpin cannot be
    /// detected through this interface.
    /// </summary>
    HostApiErrCode ACWAPI_PinSight();

    void ACWAPI_UnpinSight();

    HostApiErrCode ACWAPI_IsCurrentDatabase3D(out Bool is3D);

    #endregion

    #region Export

    /// <summary>
    /// Takes eleven delegates. There are Begin/End pairs for element, body and light, a single
    /// begin for the whole export, and separate callbacks for body geometry, parameter lists,
    /// Eltador assets and location.
    /// </summary>
    HostApiErrCode ACWAPI_ExportElement(
        in Guid exportGuid,
        HostApi.OnExportBeginMethod onExportBegin,
        HostApi.OnElementBeginMethod onElementBegin,
        HostApi.OnElementEndMethod onElementEnd,
        HostApi.OnBodyBeginMethod onBodyBegin,
        HostApi.OnBodyEndMethod onBodyEnd,
        HostApi.OnBodyGeometryDataMethod onBodyGeometryData,
        HostApi.OnLightBeginMethod onLightBegin,
        HostApi.OnLightEndMethod onLightEnd,
        HostApi.OnParameterListMethod onParameterList,
        HostApi.OnEltadorAsset onEltadorAsset,
        HostApi.OnLocation onLocation
    );

    #endregion

    HostApiErrCode ACWAPI_GetCategoryName(
        in Guid elementId,
        out string categoryName
    );

    /// <summary>
    /// elementNameCapacity is a long that bounds the name requested. A cleanup delegate comes back
    /// through an out parameter next to the name.
    /// </summary>
    HostApiErrCode ACWAPI_GetElementName(
        in Guid id,
        long elementNameCapacity,
        out string elementName,
        out HostApi.CallbackMethod cleanup
    );

    HostApiErrCode ACWAPI_GetNumberOfElements(out int numOfElements);

    HostApiErrCode ACWAPI_RegisterElementObserver(
        HostApi.OnElementChangedMethod onElementChanged
    );

    /// <summary>
    /// Takes no delegate, so it cannot single out one observer registered through
    /// ACWAPI_RegisterElementObserver.
    /// </summary>
    HostApiErrCode ACWAPI_UnregisterElementObserver();

    HostApiErrCode ACWAPI_EnumerateAllFiles(
        HostApi.OnFileMethod onFile
    );

    #region Camera/Sight

    HostApiErrCode ACWAPI_GetCurrentSight(
        out CameraInfo cameraInfo
    );

    /// <summary>
    /// The file contents are not returned; they reach the caller only through the onFileRead
    /// delegate.
    /// </summary>
    HostApiErrCode ACWAPI_ReadFile(
        string location,
        HostApi.OnFileRead onFileRead
    );

    HostApiErrCode ACWAPI_RegisterSightObserver(
        HostApi.OnCameraChangedMethod onCameraChanged
    );

    /// <summary>
    /// Reads the image with this identifier out of a GSM library part; the bytes arrive through onFileRead.
    /// </summary>
    HostApiErrCode ACWAPI_ReadImageFromGSMFile(
        string gsmFileName,
        uint imageIdentifier,
        HostApi.OnFileRead onFileRead
    );

    #endregion

    #region Model

    HostApiErrCode ACWAPI_RegisterModelObserver(
        HostApi.OnModelChangedMethod onModelChanged
    );

    HostApiErrCode ACWAPI_UnregisterModelObserver();

    /// <summary>
    /// Takes no delegate; the observer it concerns is the one passed to
    /// ACWAPI_RegisterModelObserver.
    /// </summary>
    HostApiErrCode ACWAPI_AttachModelObserver();

    #endregion

    #region Eltador Extension

    /// <summary>
    /// PlaceAssetAt below differs only by the extra ArchicadTransform. Both take the parametric
    /// options as a string.
    /// </summary>
    HostApiErrCode ELTADOR_PlaceAsset(in EltadorAssetData data, string parametricOptionsData);

    HostApiErrCode ELTADOR_PlaceAssetAt(
        in EltadorAssetData data,
        in ArchicadTransform transform,
        string parametricOptionsData
    );

    HostApiErrCode ELTADOR_DeleteAsset(
        in Guid elementId
    );

    /// <summary>
    /// Takes the same transform and options string as ELTADOR_PlaceAssetAt, but for an element that
    /// already exists and is identified by its Guid.
    /// </summary>
    HostApiErrCode ELTADOR_ModifyAsset(
        in Guid elementId,
        in ArchicadTransform transform,
        string parametricOptionsData
    );

    /// <summary>
    /// Whether no texture of the project's libraries has this name yet.
    /// </summary>
    HostApiErrCode ELTADOR_ValidateTextureNameUniqueness(string textureName, out bool isUnique);

    /// <summary>
    /// Stores the image file in the project's embedded library and writes its library path into libraryPath,
    /// at most capacity characters.
    /// </summary>
    HostApiErrCode ELTADOR_CreateEmbeddedImage(
        string imageFilePath,
        System.Text.StringBuilder libraryPath,
        int capacity
    );

    #endregion

    /// <summary>
    /// The callback is passed together with undoName and does not run on the managed side of this
    /// call.
    /// </summary>
    HostApiErrCode ACWAPI_ExecuteInUndoScope(
        string undoName,
        HostApi.UndoableCallback svcCallback
    );

    #region Stored Data In Project

    /// <summary>
    /// Stored data is a set of named byte arrays. GetStoredDataCount gives the valid indices 0 to
    /// count-1 for GetStoredDataNameAt, and each name then keys GetStoredData and DeleteStoredData.
    /// </summary>
    HostApiErrCode ACWAPI_StoreDataInProject(
        string name,
        byte[] data
    );

    HostApiErrCode ACWAPI_GetStoredDataCount(out uint count);

    /// <summary>
    /// Returns a nullable string with no error code, so null is the only failure signal, for
    /// example for an index at or past the count.
    /// </summary>
    string? ACWAPI_GetStoredDataNameAt(uint index);

    byte[]? ACWAPI_GetStoredData(string name);

    HostApiErrCode ACWAPI_DeleteStoredData(string name);

    #endregion

    #region Dispatcher

    /// <summary>
    /// The dispatcher delegate registered here is the one that ELTADOR_TriggerDispatcherCallback
    /// fires.
    /// </summary>
    HostApiErrCode ELTADOR_RegisterDispatcherCallback(
        HostApi.OnDispatcher onDispatcher
    );

    /// <summary>
    /// Fires the callback registered with ELTADOR_RegisterDispatcherCallback.
    /// </summary>
    HostApiErrCode ELTADOR_TriggerDispatcherCallback();

    #endregion

    nint ACWAPI_GetMainWindow();

    #region Version

    /// <summary>
    /// The three parts come back separately. mainVersion is unsigned, releaseVersion a signed short
    /// and buildNum an int.
    /// </summary>
    HostApiErrCode ACWAPI_GetVersion(
        out ushort mainVersion,
        out short releaseVersion,
        out int buildNum
    );

    #endregion

    /// <summary>
    /// There is one delegate per property value type: integer, double, bool, string and Guid.
    /// </summary>
    HostApiErrCode ACWAPI_GetPropertiesForElement(
        in Guid guid,
        HostApi.OnIntegerProperty onIntegerProperty,
        HostApi.OnDoubleProperty onDoubleProperty,
        HostApi.OnBoolProperty onBoolProperty,
        HostApi.OnStringProperty onStringProperty,
        HostApi.OnGuidProperty onGuidProperty
    );

    /// <summary>
    /// Returns nothing, so whether the logger was installed is not reported.
    /// </summary>
    void RegisterLogger(HostApiLog.LogMethod logCallback);

    /// <summary>
    /// The material members return data directly, not an error code. Index sets come as
    /// MaterialIndexEnumberable, and the read calls take a uint index plus a MaterialFilterMethod.
    /// </summary>
    MaterialIndexEnumberable<LibraryMaterialIndex> ACWAPI_GetLibraryMaterialIndexArray();
    MaterialIndexEnumberable<ViewMaterialIndex> ACWAPI_GetViewMaterialIndexArray();
    ArchicadMaterialData ACWAPI_ReadLibraryMaterialData(
        uint index,
        HostApi.MaterialFilterMethod filter
    );
    ArchicadMaterialData ACWAPI_ReadViewMaterialData(
        uint index,
        HostApi.MaterialFilterMethod filter
    );
    /// <summary>
    /// Takes a texture descriptor and returns another of the same type that carries the texture
    /// content.
    /// </summary>
    EltadorMaterialTextureData ACWAPI_ReadTextureDataContent(in EltadorMaterialTextureData input);
    WriteMaterialResult ACWAPI_WriteMaterialData(in ArchicadMaterialData materialData);
    LibraryMaterialIndex[]? ACWAPI_GetLibraryMaterialIndices(string name);
}
