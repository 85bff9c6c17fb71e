using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace Eltador.Gui.ViewManagement
{
	/// <summary>
	/// The clicked control is the nearest button around the element under the mouse (a text or
	/// icon inside it); without one, the element itself.
	/// </summary>
	public class SourceBoundsProvider : ISourceBoundsProvider
	{
		public UIElement GetBoundsSource(FrameworkElement element)
		{
			for (DependencyObject node = element; node != null; node = VisualTreeHelper.GetParent(node))
			{
				if (node is ButtonBase button)
				{
					return button;
				}
			}

			return element;
		}
	}
}
