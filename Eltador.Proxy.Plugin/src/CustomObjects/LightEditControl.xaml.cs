/*
 * Forwards the editor's begin and end change events to the LightEditViewModel in its DataContext.
 * Values set during a change are previewed, and the final one is saved when the change ends. Any
 * other DataContext is ignored.
 */
using System.Windows;
using System.Windows.Controls;

namespace Eltador.Proxy.Plugin.CustomObjects
{
	/// <summary>
	/// Interaction logic for LightEditControl.xaml
	/// </summary>
	public partial class LightEditControl : UserControl
	{
		public LightEditControl()
		{
			InitializeComponent();
		}

		private void LightEditControl_OnBeginChangeValue(object sender, RoutedEventArgs e)
		{
			if (DataContext is LightEditViewModel viewModel)
			{
				viewModel.BeginChange();
			}
		}

		private void LightEditControl_OnEndChangeValue(object sender, RoutedEventArgs e)
		{
			if (DataContext is LightEditViewModel viewModel)
			{
				viewModel.EndChange();
			}
		}
	}
}
