/*
 * Code-behind for a BIM element detail view: it scrolls back to the top whenever its list gets a
 * new data context, and hands the browse-back command to its view model.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Eltador.Gui.Bim
{
	/// <summary>
	///     Interaction logic for BimElementDetail.xaml
	/// </summary>
	[SuppressMessage("ReSharper", "XamlInheritedStyleIsOverridden")]
	public partial class BimElementDetail : UserControl
	{
		/// <summary>
		/// The cast throws InvalidCastException if DataContext holds another type, and gives null
		/// when no context is set.
		/// </summary>
		public BimElementDetailViewModel ViewModel => (BimElementDetailViewModel)DataContext;

		public BimElementDetail()
		{
			InitializeComponent();
		}

		private void ItemsList_OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			ScrollViewer.ScrollToTop();
		}

		private void BrowseBack_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			// The null check makes the command do nothing before a view model is attached.
			ViewModel?.ExitElementDetail();
		}
	}
}
