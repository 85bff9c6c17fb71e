/*
 * Declares two routed UI commands that set and clear a cursor override on the renderer window.
 * Both are created without text or input gestures.
 */
using System.Windows;
using System.Windows.Input;

namespace Eltador.Gui.EltadorCursors {
    public static class CursorCommands {
        public static readonly RoutedUICommand SetRendererWindowCursorOverrideCommand = new RoutedUICommand();
        public static readonly RoutedUICommand ClearRendererWindowCursorOverrideCommand = new RoutedUICommand();
    }
}
