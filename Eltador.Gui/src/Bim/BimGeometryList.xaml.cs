/*
 * Code-behind that passes tree view hover and selection on to the view model. It raises element
 * activation when the user presses the header of an item that is already selected.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Eltador.Gui.Bim
{
	/// <summary>
	/// Interaction logic for BimGeometryList.xaml
	/// </summary>
	public partial class BimGeometryList : UserControl
	{
		public BimGeometryListViewModel ViewModel => (BimGeometryListViewModel)DataContext;

		public BimGeometryList()
		{
			InitializeComponent();
		}

		private void TreeViewItem_MouseEnterHeader(object sender, RoutedEventArgs e)
		{
			// The as-cast gives null for data that is not a BIM item, which clears the hover.
			var treeViewItem = ((FrameworkElement)sender).DataContext as HierarchicalBimItemViewModel;
			if (ViewModel != null)
			{
				ViewModel.HoveredBimElement = treeViewItem;
			}
		}

		private void TreeViewItem_MouseLeaveHeader(object sender, RoutedEventArgs e)
		{
			if (ViewModel == null) return;

			var treeViewItem = ((FrameworkElement)sender).DataContext as HierarchicalBimItemViewModel;
			// Hover is cleared only if it still points at this item, so leaving one header after
			// entering another does not wipe the newer hover.
			if (ViewModel.HoveredBimElement == treeViewItem)
			{
				ViewModel.HoveredBimElement = null;
			}
		}

		private void TreeView_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
		{
			if (ViewModel == null) return;
			if (e.NewValue == null)
			{
				ViewModel.SelectedBimElement = null;
				return;
			}

			var item = e.NewValue as HierarchicalBimItemViewModel;
			ViewModel.SelectedBimElement = item;
		}
		
		private void TreeViewItem_PreviewMouseDown(object sender, MouseButtonEventArgs e)
		{
			if (ViewModel == null) return;
			
			// PreviewMouseDown tunnels through every enclosing TreeViewItem. Only the innermost
			// item that holds the click source reacts.
			if (ContainingItem(e.OriginalSource as DependencyObject) != sender) return;

			object dataItem = ((TreeViewItem) sender).DataContext;
			// The preview runs before selection changes, so the first press on an item selects it
			// and a later press on the selected item activates it.
			if (ViewModel.SelectedBimElement == (HierarchicalBimItemViewModel)dataItem)
			{
				ViewModel.RaiseElementActivated();
			}
		}

		private static TreeViewItem ContainingItem(DependencyObject element)
		{
			while (element != null && !(element is TreeViewItem))
			{
				// Climbs the visual tree, and falls back to the logical tree for elements that are
				// not Visuals, such as text runs.
				element = element is Visual ? VisualTreeHelper.GetParent(element) : LogicalTreeHelper.GetParent(element);
			}
			return element as TreeViewItem;
		}
	}
}
