/*
 * Lays out tick labels along a slider's width: the first child sits at the left edge, the last at
 * the right edge, and each one between is centred on an evenly spaced position, with every child
 * given the full height.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Eltador.Gui.Settings
{
	public class SliderTicksPanel : Panel
	{
		public SliderTicksPanel()
		{
		}

		protected override Size MeasureOverride(Size availableSize)
		{
			var children = InternalChildren.Cast<UIElement>();
			foreach (var child in children)
			{
				child.Measure(availableSize);
			}

			// Desired width is the sum of child widths and height is that of the tallest child;
			// DefaultIfEmpty gives height 0 when there are no children, where Max would otherwise
			// throw.
			return new Size(
				children.Sum(c => c.DesiredSize.Width),
				children.Select(c => c.DesiredSize.Height).DefaultIfEmpty(0).Max());
		}

		protected override Size ArrangeOverride(Size finalSize)
		{
			// Arrange children spacedly
			for (int index = 0; index < InternalChildren.Count; index++)
			{
				var child = InternalChildren[index];
				double tickWidth = child.DesiredSize.Width;
				Rect rect;
				if (index == 0)
				{
					rect = new Rect(0, 0, tickWidth, finalSize.Height);
				}
				else
				{
					// Example: four children across width 300 are centred at 100 and 200 for the
					// middle two. A single child takes only the index 0 branch, so this division
					// never runs with Count - 1 equal to zero.
					double fromZero = (index * finalSize.Width) / (InternalChildren.Count - 1);
					if (index == InternalChildren.Count - 1)
					{
						rect = new Rect(finalSize.Width - tickWidth, 0, tickWidth, finalSize.Height);
					}
					else
					{
						rect = new Rect(fromZero - (tickWidth / 2), 0, tickWidth, finalSize.Height);
					}
				}
				InternalChildren[index].Arrange(rect);
			}
			return finalSize;
		}
	}
}
