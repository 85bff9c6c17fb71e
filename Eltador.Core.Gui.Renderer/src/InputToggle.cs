/*
 * A toggle button subclass that uses a default style keyed to its own type.
 */
using System.Windows;
using System.Windows.Controls.Primitives;

namespace Eltador.Core.Gui.Renderer
{
    public class InputToggle : ToggleButton
    {
        static InputToggle()
        {
            // Without this override, WPF applies ToggleButton's theme style rather than a style
            // keyed to InputToggle.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(InputToggle), new FrameworkPropertyMetadata(typeof(InputToggle)));
        }
    }
}
