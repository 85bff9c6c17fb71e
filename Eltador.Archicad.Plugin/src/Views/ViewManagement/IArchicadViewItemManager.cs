/*
 * Manages navigator view items. It gets or creates the Eltador folder item; creates, renames and
 * deletes view items by GUID; and lists all items. It also reads or sets an item's position under
 * its parent, given as a predecessor GUID, and reads view settings.
 */
using Eltador.Archicad.ArchicadApi;

namespace Eltador.Archicad.Plugin.Views.ViewManagement;

public interface IArchicadViewItemManager
{
    API_NavigatorItem GetOrCreateEltadorFolderItem();
    API_NavigatorItem CreateViewItem(string viewName, ProjectionInfoParams projection3DInfo, API_NavigatorView viewSettings);
    void RenameViewItem(Guid toBeRenamed, string newViewName);
    void DeleteViewItem(Guid toBeDeleted);

    IEnumerable<API_NavigatorItem> GetAllNavigatorItems();
    void MoveToLastPositionInParent(API_NavigatorItem viewItem, API_NavigatorItem parentItem);
    void MoveToPositionInParent(API_NavigatorItem viewItem, API_NavigatorItem parentItem, Guid predecessorGuid);
    (API_NavigatorItem parentItem, Guid predecessorGuid) GetViewItemPosition(API_NavigatorItem viewItem);

    API_NavigatorItem GetViewItem(Guid viewId);
    API_NavigatorView GetViewSettings(API_NavigatorItem viewItem);
}
