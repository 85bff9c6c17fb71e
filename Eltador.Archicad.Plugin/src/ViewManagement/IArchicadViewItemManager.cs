/*
 * Manages view items in the Archicad navigator. It creates items under a folder item, renames or
 * deletes them by GUID, reads their view settings, and moves them within a parent.
 */
using System;
using System.Collections.Generic;
using Eltador.Archicad.ArchicadApi;

namespace Eltador.Archicad.Plugin.ViewManagement
{
    public interface IArchicadViewItemManager
    {
        API_NavigatorItem GetOrCreateEltadorFolderItem();
        API_NavigatorItem CreateViewItem(string viewName, ProjectionInfoParams projection3DInfo, API_NavigatorView viewSettings);
        void RenameViewItem(Guid toBeRenamed, string newViewName);
        void DeleteViewItem(Guid toBeDeleted);
        IEnumerable<API_NavigatorItem> GetAllNavigatorItems();
        void MoveToLastPositionInParent(API_NavigatorItem viewItem, API_NavigatorItem parentItem);
        void MoveToPositionInParent(API_NavigatorItem viewItem, API_NavigatorItem parentItem, Guid predecessorGuid);
        (API_NavigatorItem parentItem, Guid predecessorViewGuid) GetViewItemPosition(API_NavigatorItem viewItem);
        API_NavigatorItem GetViewItem(Guid viewId);
        API_NavigatorView GetViewSettings(API_NavigatorItem viewItem);
    }
}
