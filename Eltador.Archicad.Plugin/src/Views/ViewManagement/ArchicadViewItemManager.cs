/*
 * Wraps the host's navigator calls for the 3D model view map: searching, creating, moving,
 * renaming and deleting view items and reading their settings. Each host call's result is checked,
 * and anything other than NoError is thrown as ArchicadInternalException naming the call. Child
 * lists are read in two steps: first a count, then an array of that size filled by the host. Items
 * are created with no parent or predecessor, so callers place them afterwards with
 * MoveToLastPositionInParent or MoveToPositionInParent, using a position from GetViewItemPosition.
 */
using Eltador.Archicad.ArchicadApi;
using Eltador.Archicad.ArchicadApi.Exceptions;

namespace Eltador.Archicad.Plugin.Views.ViewManagement;

public class ArchicadViewItemManager : IArchicadViewItemManager
{
    private readonly IHostApi _hostApi;

    public ArchicadViewItemManager(IHostApi hostApi)
    {
        _hostApi = hostApi;
    }

    /// <summary>
    /// Returns perspective items first, then axonometric ones, and drops any whose view settings
    /// have usePhotoRendering set. This costs one extra host call per item, and ToArray runs the
    /// filter once, at call time.
    /// </summary>
    public IEnumerable<API_NavigatorItem> GetAllNavigatorItems()
    {
        var perspectiveItems = GetFilteredNavigatorItems(PerspectiveFilterItem);
        var axonometricItems = GetFilteredNavigatorItems(AxonometricFilterItem);
        return perspectiveItems
            .Concat(axonometricItems)
            .Where(item => !GetNavigatorView(item).usePhotoRendering)
            .ToArray();
    }

    /// <summary>
    /// Builds a fresh filter item on each access; only the item type and map id are set for the
    /// search.
    /// </summary>
    private API_NavigatorItem PerspectiveFilterItem =>
        new API_NavigatorItem
        {
            itemType = API_NavigatorItemTypeID.APINavigate_Perspective,
            mapId = API_NavigatorMapID.APINavimap_3DModelViewID
        };

    private API_NavigatorItem AxonometricFilterItem =>
        new API_NavigatorItem
        {
            itemType = API_NavigatorItemTypeID.APINavigate_Axonometry,
            mapId = API_NavigatorMapID.APINavimap_3DModelViewID
        };

    private API_NavigatorItem[] GetFilteredNavigatorItems(API_NavigatorItem filterItem)
    {
        // The first call yields only the number of matches, which sizes the array for the second
        // call.
        var result = _hostApi.ACWAPI_Navigator_SearchNavigatorItemNum(ref filterItem, out var cnt);
        if (result != HostApiErrCode.NoError)
            throw new ArchicadInternalException(result, nameof(_hostApi.ACWAPI_Navigator_SearchNavigatorItemNum));

        // A count of zero or less returns an empty array without making the second host call.
        if (cnt <= 0)
            return [];

        var filteredNavigatorItems = new API_NavigatorItem[cnt];
        result = _hostApi.ACWAPI_Navigator_SearchNavigatorItem(ref filterItem, cnt, ref filteredNavigatorItems);
        if (result != HostApiErrCode.NoError)
            throw new ArchicadInternalException(result, nameof(_hostApi.ACWAPI_Navigator_SearchNavigatorItem));

        return filteredNavigatorItems;
    }

    /// <summary>
    /// Looks for a folder named exactly "Eltador" under the first child of the root and creates it
    /// if none is found. The name match is case-sensitive, and duplicate names return the first
    /// match.
    /// </summary>
    public API_NavigatorItem GetOrCreateEltadorFolderItem()
    {
        var navigatorSet = new API_NavigatorSet
        {
            mapId = API_NavigatorMapID.APINavimap_3DModelViewID
        };
        // The set's rootGuid, used below, is read from navigatorSet after the host fills it in.
        var result = _hostApi.ACWAPI_Navigator_GetNavigatorSet(ref navigatorSet, IntPtr.Zero);
        if (result != HostApiErrCode.NoError)
            throw new ArchicadInternalException(result, nameof(_hostApi.ACWAPI_Navigator_GetNavigatorSet));

        var rootItem = new API_NavigatorItem
        {
            mapId = navigatorSet.mapId
        };
        result = _hostApi.ACWAPI_Navigator_GetNavigatorItem(ref navigatorSet.rootGuid, ref rootItem);

        if (result != HostApiErrCode.NoError)
            throw new ArchicadInternalException(result, nameof(_hostApi.ACWAPI_Navigator_GetNavigatorItem));

        result = _hostApi.ACWAPI_Navigator_GetNavigatorChildNum(ref rootItem, out var numChildren);
        if (result != HostApiErrCode.NoError)
            throw new ArchicadInternalException(result, nameof(_hostApi.ACWAPI_Navigator_GetNavigatorChildNum));

        // An empty root is an error rather than a reason to create the folder, because the search
        // and the creation both happen under the root's first child.
        if (numChildren <= 0)
            throw new InvalidOperationException("Root navigator item has no children");

        var children = new API_NavigatorItem[numChildren];
        result = _hostApi.ACWAPI_Navigator_GetNavigatorChildrenItems(ref rootItem, numChildren, ref children); 
        if (result != HostApiErrCode.NoError)
            throw new ArchicadInternalException(result, nameof(_hostApi.ACWAPI_Navigator_GetNavigatorChildrenItems));

        var mainView = children[0];
        // If the main view has no children the array is empty, so the loop finds nothing and the
        // folder is created.
        result = _hostApi.ACWAPI_Navigator_GetNavigatorChildNum(ref mainView, out numChildren);
        if (result != HostApiErrCode.NoError)
            throw new ArchicadInternalException(result, nameof(_hostApi.ACWAPI_Navigator_GetNavigatorChildNum));

        var mainViewFolderChildren = new API_NavigatorItem[numChildren];
        result = _hostApi.ACWAPI_Navigator_GetNavigatorChildrenItems(ref mainView, numChildren, ref mainViewFolderChildren);
        if (result != HostApiErrCode.NoError)
            throw new ArchicadInternalException(result, nameof(_hostApi.ACWAPI_Navigator_GetNavigatorChildrenItems));

        foreach (var child in mainViewFolderChildren)
        {
            if (child.Name == "Eltador")
                return child;
        }

        var viewSettings = new API_NavigatorView();
        // The first entry is the guid of the main view whose children were just searched;
        // CreateViewItem passes two empty guids instead.
        var predGuids = new[] { mainView.guid, Guid.Empty };

        var eltadorFolder = new API_NavigatorItem
        {
            Name = "Eltador",
            mapId = API_NavigatorMapID.APINavimap_3DModelViewID,
            itemType = API_NavigatorItemTypeID.APINavigate_DummyFolder
        };

        // eltadorFolder is passed by ref, so the returned item carries what the host fills in,
        // such as the guid that CreateNativeView then moves new views under.
        result = _hostApi.ACWAPI_Navigator_NewNavigatorView(ref eltadorFolder, ref viewSettings, predGuids);

        if (result != HostApiErrCode.NoError)
            throw new ArchicadInternalException(result, nameof(_hostApi.ACWAPI_Navigator_NewNavigatorView));

        return eltadorFolder;
    }

    public API_NavigatorItem CreateViewItem(string viewName, ProjectionInfoParams projection3DInfo, API_NavigatorView viewSettings)
    {
        var viewItem = new API_NavigatorItem
        {
            Name = viewName,
            mapId = API_NavigatorMapID.APINavimap_3DModelViewID,
            itemType = projection3DInfo.isPersp
                ? API_NavigatorItemTypeID.APINavigate_Perspective
                : API_NavigatorItemTypeID.APINavigate_Axonometry,
            customName = true
        };
        // No parent or predecessor is given, so callers move the item afterwards if it must sit
        // somewhere specific.
        var predGuids = new[] { Guid.Empty, Guid.Empty };
        var result = _hostApi.ACWAPI_Navigator_NewNavigatorView(ref viewItem, ref viewSettings, predGuids);
        if (result != HostApiErrCode.NoError)
            throw new ArchicadInternalException(result, nameof(_hostApi.ACWAPI_Navigator_NewNavigatorView));

        // The item is returned after the by-ref call, so it carries the guid that callers read.
        return viewItem;
    }

    public void MoveToLastPositionInParent(API_NavigatorItem viewItem, API_NavigatorItem parentItem)
    {
        var result = _hostApi.ACWAPI_Navigator_GetNavigatorChildNum(ref parentItem, out var hChildCount);
        if (result != HostApiErrCode.NoError)
            throw new ArchicadInternalException(result, nameof(_hostApi.ACWAPI_Navigator_GetNavigatorChildNum));

        var lastChildGuid = Guid.Empty;

        // With no children the predecessor stays Guid.Empty; otherwise the last child is used, for
        // example index 2 of three children.
        if (hChildCount > 0)
        {
            var hChildItems = new API_NavigatorItem[hChildCount];
            result = _hostApi.ACWAPI_Navigator_GetNavigatorChildrenItems(ref parentItem, hChildCount, ref hChildItems);
            if (result != HostApiErrCode.NoError)
                throw new ArchicadInternalException(result,
                    nameof(_hostApi.ACWAPI_Navigator_GetNavigatorChildrenItems));

            lastChildGuid = hChildItems[hChildCount - 1].guid; /* last child */
        }

        MoveToPositionInParent(viewItem, parentItem, lastChildGuid);
    }

    public void MoveToPositionInParent(API_NavigatorItem viewItem, API_NavigatorItem parentItem, Guid predecessorGuid)
    {
        // Guid.Empty as predecessorGuid is what GetViewItemPosition and MoveToLastPositionInParent
        // pass for a first position or an empty parent.
        var result = _hostApi.ACWAPI_Navigator_SetNavigatorItemPosition(ref viewItem.guid, ref parentItem.guid, ref predecessorGuid);
        if (result != HostApiErrCode.NoError)
            throw new ArchicadInternalException(result, nameof(_hostApi.ACWAPI_Navigator_SetNavigatorItemPosition));
    }

    public (API_NavigatorItem, Guid) GetViewItemPosition(API_NavigatorItem viewItem)
    {
        var parentItem = new API_NavigatorItem
        {
            mapId = viewItem.mapId
        };
        var result = _hostApi.ACWAPI_Navigator_GetNavigatorParentItem(ref viewItem.guid, ref parentItem);
        if (result != HostApiErrCode.NoError)
            throw new ArchicadInternalException(result, nameof(_hostApi.ACWAPI_Navigator_GetNavigatorParentItem));

        result = _hostApi.ACWAPI_Navigator_GetNavigatorChildNum(ref parentItem, out var childNum);
        if (result != HostApiErrCode.NoError)
            throw new ArchicadInternalException(result, nameof(_hostApi.ACWAPI_Navigator_GetNavigatorChildNum));

        var predGuid = Guid.Empty;
        // With one child or none there is no predecessor to find, so the children are not fetched.
        if (childNum > 1)
        {
            var childs = new API_NavigatorItem[childNum];
            result = _hostApi.ACWAPI_Navigator_GetNavigatorChildrenItems(ref parentItem, childNum, ref childs);
            if (result != HostApiErrCode.NoError)
                throw new ArchicadInternalException(result,
                    nameof(_hostApi.ACWAPI_Navigator_GetNavigatorChildrenItems));

            // The loop starts at 1 because the first child has no predecessor. For children A, B,
            // C with viewItem C the result is B, while an item at index 0 or missing from the list
            // gives Guid.Empty.
            for (var i = 1; i < childNum; i++)
            {
                if (childs[i].guid != viewItem.guid) continue;
                predGuid = childs[i - 1].guid;
                break;
            }
        }

        return (parentItem, predGuid);
    }

    public void DeleteViewItem(Guid toBeDeleted)
    {
        var result = _hostApi.ACWAPI_Navigator_DeleteNavigatorView(ref toBeDeleted);
        if (result != HostApiErrCode.NoError)
            throw new ArchicadInternalException(result, nameof(_hostApi.ACWAPI_Navigator_DeleteNavigatorView));
    }

    public void RenameViewItem(Guid toBeRenamed, string newViewName)
    {
        // The current item is fetched first so that only the name and the custom-name flag change
        // when it is written back.
        var item = GetViewItem(toBeRenamed);
        item.Name = newViewName;
        item.customName = true;
        var result = _hostApi.ACWAPI_Navigator_ChangeNavigatorItem(ref item);
        if (result != HostApiErrCode.NoError)
            throw new ArchicadInternalException(result, nameof(_hostApi.ACWAPI_Navigator_ChangeNavigatorItem));
    }

    public API_NavigatorItem GetViewItem(Guid viewId)
    {
        // The lookup always runs in the 3D model view map.
        var item = new API_NavigatorItem
        {
            mapId = API_NavigatorMapID.APINavimap_3DModelViewID
        };
        var result = _hostApi.ACWAPI_Navigator_GetNavigatorItem(ref viewId, ref item);
        if (result != HostApiErrCode.NoError)
            throw new ArchicadInternalException(result, nameof(_hostApi.ACWAPI_Navigator_GetNavigatorItem));

        return item;
    }

    public API_NavigatorView GetViewSettings(API_NavigatorItem viewItem)
    {
        // viewItem is passed through unchanged, unlike in GetNavigatorView, which fills in a
        // missing map id and rejects an empty guid.
        var viewSettings = new API_NavigatorView();
        var result = _hostApi.ACWAPI_Navigator_GetNavigatorView(ref viewItem, ref viewSettings);
        if (result != HostApiErrCode.NoError)
            throw new ArchicadInternalException(result, nameof(_hostApi.ACWAPI_Navigator_GetNavigatorView));

        return viewSettings;
    }

    private API_NavigatorView GetNavigatorView(API_NavigatorItem item)
    {
        // An item with map id NONE is looked up in the 3D model view map.
        if (item.mapId == API_NavigatorMapID.NONE)
            item.mapId = API_NavigatorMapID.APINavimap_3DModelViewID;

        // An empty guid is rejected with ArgumentException before any host call, so
        // GetAllNavigatorItems throws rather than skipping such an item.
        if (item.guid == Guid.Empty)
            throw new ArgumentException("Guid can't be empty.", nameof(item));

        var viewSettings = new API_NavigatorView();
        var result = _hostApi.ACWAPI_Navigator_GetNavigatorView(ref item, ref viewSettings);
        if (result != HostApiErrCode.NoError)
            throw new ArchicadInternalException(result, nameof(_hostApi.ACWAPI_Navigator_GetNavigatorView));

        return viewSettings;
    }
}
