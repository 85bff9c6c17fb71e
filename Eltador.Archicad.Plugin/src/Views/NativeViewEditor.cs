/*
 * Creates and edits 3D navigator views from a Camera and a SunPosition. Each view is made by
 * writing the camera and sun into the host's current 3D projection settings, adding a zoom box for
 * orthogonal cameras, and then creating a navigator item through IArchicadViewItemManager. Editing
 * anything besides the name deletes and recreates the view, so callers must use the guid returned
 * by ModifyNativeView afterwards. Reading an existing view's state depends on first navigating to
 * it, because the camera and sun parsers read whatever view is current.
 */
using Eltador.Archicad.ArchicadApi;
using Eltador.Archicad.ArchicadApi.Exceptions;
using Eltador.Cad.Views;
using Eltador.Archicad.Plugin.Views.ViewManagement;

namespace Eltador.Archicad.Plugin.Views;

public class NativeViewEditor
{
    private readonly IHostApi _hostApi;
    private readonly IArchicadViewItemManager _viewItemManager;
    private readonly ArchicadSunAndLocationParser _sunAndLocationParser;
    private readonly ArchicadCameraParser _cameraParser;
    private readonly ILogger _logger;

    public NativeViewEditor(IHostApi hostApi, IArchicadViewItemManager viewItemManager,
        ArchicadSunAndLocationParser sunAndLocationParser, ArchicadCameraParser cameraParser, ILogger logger)
    {
        _hostApi = hostApi;
        _viewItemManager = viewItemManager;
        _sunAndLocationParser = sunAndLocationParser;
        _cameraParser = cameraParser;
        _logger = logger;
    }

    /// <summary>
    /// Builds the view from the camera and sun, puts it last in the "Eltador" folder and then
    /// shows it. The GoToView result is not checked, so a failed navigation does not stop the new
    /// guid from being returned.
    /// </summary>
    public Guid CreateNativeView(string viewName, Camera camera, SunPosition sunPosition)
    {
        var emptyViewSettings = new API_NavigatorView
        {
            drawingScale = 1 // make sure the view is creatable (drawing scale != 0)
        };
        var newNavigatorItem = CreateView(viewName, camera, sunPosition, emptyViewSettings);
        // The move happens after creation because CreateViewItem adds the item with no parent or
        // predecessor.
        var parentEltadorViewItem = _viewItemManager.GetOrCreateEltadorFolderItem();
        _viewItemManager.MoveToLastPositionInParent(newNavigatorItem, parentEltadorViewItem);
        _hostApi.ACWAPI_Automate_GoToView(ref newNavigatorItem.guid);
        return newNavigatorItem.guid;
    }

    /// <summary>
    /// Only a rename with camera and sun both null keeps the same navigator item and guid. For
    /// example, name "A" with camera and sun null renames in place, while any non-null camera or
    /// sun, or all three arguments null, goes through ReplaceNativeView and yields a new guid.
    /// </summary>
    public (Guid NavigatorItemGuid, ViewPropertySetResult Result) ModifyNativeView(Guid viewId, string? name, Camera? camera,
        SunPosition? sunPosition)
    {
        // This stays equal to viewId until ReplaceNativeView returns, so on failure the caller
        // gets back the original guid.
        var newViewId = viewId;
        try
        {
            if (name != null && camera == null && sunPosition == null)
                _viewItemManager.RenameViewItem(viewId, name);
            else
                newViewId = ReplaceNativeView(viewId, name, camera, sunPosition);
        }
        catch (Exception e)
        {
            // Every exception is logged and reported as Failed instead of being rethrown.
            _logger.LogException(e);
            return (newViewId, ViewPropertySetResult.Failed);
        }

        return (newViewId, ViewPropertySetResult.Succeeded);
    }

    private Guid ReplaceNativeView(Guid viewId, string? name, Camera? camera, SunPosition? sunPosition)
    {
        var viewState = CaptureViewState(viewId);

        // Arguments left null keep the captured values, so passing only a camera keeps the old
        // name, sun and view settings.
        name ??= viewState.Name;
        camera ??= viewState.Camera;
        sunPosition ??= viewState.SunPosition;

        // The old view's settings, including its zoom, are carried over; only an orthogonal camera
        // replaces the zoom inside CreateView.
        var newNavigatorItem = CreateView(name, camera, sunPosition, viewState.ViewSettings);
        // The new item goes after the old item's predecessor in the old parent, so once the old
        // item is deleted the new one sits in its slot.
        UpdateViewItemPosition(newNavigatorItem, viewState.ItemPosition);

        // delete the old item after the new one was created successfully
        // to avoid leaving the user without any view if creating the new one fails
        _viewItemManager.DeleteViewItem(viewId);

        // show it
        _hostApi.ACWAPI_Automate_GoToView(ref newNavigatorItem.guid);
        return newNavigatorItem.guid;
    }

    private API_NavigatorItem CreateView(string name, Camera camera, SunPosition sunPosition, API_NavigatorView viewSettings)
    {
        // This changes the host's live 3D projection before the item is created; CreateViewItem
        // reads only isPersp from the returned value, to choose between a perspective and an
        // axonometric item.
        var projectionInfo = Set3DProjection(camera, sunPosition);
        var zoomWindow = GetZoomBox(camera);
        if (zoomWindow != null)
        {
            // This is only set for orthogonal cameras; for perspective cameras the incoming
            // settings keep whatever zoom they already had.
            viewSettings.zoom = zoomWindow.Value;
            viewSettings.saveZoom = true;
        }

        return _viewItemManager.CreateViewItem(name, projectionInfo, viewSettings);
    }

    private void UpdateViewItemPosition(API_NavigatorItem newNavigatorItem, (API_NavigatorItem, Guid) itemPosition)
    {
        _viewItemManager.MoveToPositionInParent(newNavigatorItem, itemPosition.Item1, itemPosition.Item2);
    }

    private ViewState CaptureViewState(Guid viewId)
    {
        var viewItem = _viewItemManager.GetViewItem(viewId);

        // Navigation must succeed before the parsers run, because GetCurrentCamera and
        // GetCurrentSunPosition take no item and read the view that is current.
        var result = _hostApi.ACWAPI_Automate_GoToView(ref viewItem.guid);
        if (result != HostApiErrCode.NoError)
            throw new ArchicadInternalException(result, nameof(IHostApi.ACWAPI_Automate_GoToView));

        return new ViewState
        {
            Name = viewItem.Name,
            Camera = _cameraParser.GetCurrentCamera(),
            SunPosition = _sunAndLocationParser.GetCurrentSunPosition(),
            ItemPosition = _viewItemManager.GetViewItemPosition(viewItem),
            ViewSettings = _viewItemManager.GetViewSettings(viewItem)
        };
    }

    private ProjectionInfoParams Set3DProjection(Camera camera, SunPosition sunPosition)
    {
        // The current settings are read first and then written back, so fields not touched by the
        // camera and sun updates keep their values.
        var getResult = _hostApi.ACWAPI_Environment_Get3DProjectionSets(out var projection3DInfo);
        if (getResult != HostApiErrCode.NoError)
            throw new ArchicadInternalException(getResult, nameof(IHostApi.ACWAPI_Environment_Get3DProjectionSets));

        ArchicadCameraParser.UpdateProjectionInfoFromCameraParams(ref projection3DInfo, camera);
        ArchicadSunAndLocationParser.UpdateProjectionInfoFromSunPosition(ref projection3DInfo, sunPosition);

        // aims for zoom box
        // but is overwritten if API_NavigatorView has its zoom and saveZoom set
        var atomic = false;
        var changeResult = _hostApi.ACWAPI_Environment_Change3DProjectionSets(ref projection3DInfo, atomic);
        if (changeResult != HostApiErrCode.NoError)
            throw new ArchicadInternalException(changeResult, nameof(IHostApi.ACWAPI_Environment_Change3DProjectionSets));

        return projection3DInfo;
    }

    private API_Box? GetZoomBox(Camera camera)
    {
        API_Box? zoomBox = default;
        if (camera is OrthogonalCamera)
        {
            var result = _hostApi.ACWAPI_Environment_Get3DWindowSets(out var projectionInfo);
            if (result != HostApiErrCode.NoError)
                throw new ArchicadInternalException(result, nameof(IHostApi.ACWAPI_Environment_Get3DWindowSets));

            zoomBox = _cameraParser.ParseZoomWindow((OrthogonalCamera)camera, projectionInfo);
        }

        return zoomBox;
    }

    private class ViewState
    {
        public required string Name { get; init; }
        public required Camera Camera { get; init; }
        public required SunPosition? SunPosition { get; init; }
        /// <summary>
        /// Holds the parent item and the guid of the preceding sibling, which is Guid.Empty when
        /// the view is first among its siblings or is not found.
        /// </summary>
        public required (API_NavigatorItem Item, Guid) ItemPosition { get; init; }
        public required API_NavigatorView ViewSettings { get; init; }
    }
}
