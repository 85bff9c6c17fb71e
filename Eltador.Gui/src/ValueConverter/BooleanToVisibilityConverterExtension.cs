/*
 * Exposes one shared BooleanToVisibilityConverter so bindings can reuse it through a static
 * property.
 */
using System.Windows;
using System.Windows.Controls;

namespace Eltador.Gui.ValueConverter
{
    public static class BooleanToVisibilityConverterExtension
    {
        public static BooleanToVisibilityConverter Instance { get; } = new BooleanToVisibilityConverter();
    }
}
