/*
 * Adds a push button to a ribbon panel or a split button, attaches contextual help and a tooltip,
 * and returns the created item.
 */
using Autodesk.Revit.UI;

namespace MaterialConversion {
    public static class RibbonPanelExtensions {

        public static RibbonItem AddItemWithHelp(this RibbonPanel panel, PushButtonData itemData, ContextualHelp contextualHelp , string tooltip)
        {
            // Help and tooltip are set on the item returned by the panel, so the button must be
            // added first.
            var item = panel.AddItem( itemData);
            item.SetContextualHelp( contextualHelp );
            item.ToolTip = tooltip;
            return item;
        }
    }

    public static class SplitButtonExtensions {

        public static RibbonItem AddItemWithHelp( this SplitButton panel, PushButtonData itemData, ContextualHelp contextualHelp, string tooltip ) {
            // The returned PushButton serves as the RibbonItem result.
            PushButton button = panel.AddPushButton( itemData );
            button.SetContextualHelp( contextualHelp );
            button.ToolTip = tooltip;
            return button;
        }
    }
}
