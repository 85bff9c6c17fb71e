/*
 * Specializes BoolToValueConverter for string results and adds no members.
 */
using System.Windows;
using System.Windows.Controls;

namespace Eltador.Gui.ValueConverter
{
    public class BoolToStringConverter : BoolToValueConverter<string>
    {
    }
}
