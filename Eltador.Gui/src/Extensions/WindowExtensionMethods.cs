/*
 * Reports whether a window was shown as a dialog by reading WPF's non-public _showingAsDialog
 * field through reflection. It returns false when that field is not found.
 */
using System.Reflection;
using System.Windows;

namespace Eltador.Gui.Extensions {
    public static class WindowExtensionMethods {
        public static bool IsModal(this Window window) {
            var fieldInfo = typeof(Window).GetField("_showingAsDialog", BindingFlags.Instance | BindingFlags.NonPublic);
            return fieldInfo != null && (bool) fieldInfo.GetValue(window);
        }
    }
}
