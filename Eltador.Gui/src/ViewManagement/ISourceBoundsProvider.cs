using System.Windows;

namespace Eltador.Gui.ViewManagement
{
	/// <summary>
	/// Finds the element whose bounds a popup opened from a click is placed against.
	/// </summary>
	public interface ISourceBoundsProvider
	{
		/// <param name="element">The element under the mouse.</param>
		UIElement GetBoundsSource(FrameworkElement element);
	}
}
