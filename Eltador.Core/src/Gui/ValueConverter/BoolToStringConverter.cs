using System.Windows;

namespace Eltador.Gui.ValueConverter
{
	/// <summary>
	///		Denotes a converter which converts a boolean value into a string containing either "True" or "False" (not localized).
	/// </summary>
	public class BoolToStringConverter : BoolToValueConverter<string>
    {
    }
}
