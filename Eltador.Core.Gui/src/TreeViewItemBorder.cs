/*
 * A Border that, on load and after every layout pass, sets its left margin to the X position of
 * the enclosing TreeView's origin in the coordinates of its nearest TreeViewItem ancestor. An item
 * indented 40 px right of the tree gets a margin of -40, so the border reaches back to the tree's
 * left edge. Without both ancestors the margin is reset to zero.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Eltador.Core.Gui
{
	public class TreeViewItemBorder : Border
	{
		public TreeViewItemBorder()
		{
			Loaded += UpdateMargin;
			LayoutUpdated += UpdateMargin;
		}

		private void UpdateMargin(object sender, System.EventArgs e)
		{
			if (VisualParent is null)
			{
				Margin = new Thickness();
				return;
			}
			TreeView ancestor = null;
			TreeViewItem ancestorItem = null;
			DependencyObject parent = this;
			do
			{
				parent = VisualTreeHelper.GetParent(parent);
				if (parent is null)
				{
					Margin = new Thickness();
					return;
				}
				// Only the first TreeViewItem met is kept, while the TreeView candidate is
				// overwritten at each step; the loop ends at the first TreeView found at or above
				// the nearest item.
				if (ancestorItem is null)
				{
					ancestorItem = parent as TreeViewItem;
				}
				ancestor = parent as TreeView;
			} while (ancestor is null || ancestorItem is null);

			Point translatedPoint = new Point();
			translatedPoint = ancestor.TranslatePoint(translatedPoint, ancestorItem);
			Margin = new Thickness(translatedPoint.X, 0, 0, 0);
		}
	}
}
