using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Eltador.Utilities;

namespace Eltador.Gui.Settings.Presets
{
	/// <summary>
	/// Interaction logic for SettingsPresetLoadDialog.xaml
	/// </summary>
	public partial class SettingsPresetLoadDialog : InteropWindow
	{
		public SettingsPresetLoadDialog(SettingsPresetLoadViewModel viewModel)
		{
			DataContext = viewModel;
			this.InitializeComponent();
		}

		public SettingsPresetLoadViewModel ViewModel => DataContext as SettingsPresetLoadViewModel;

		/// <summary>
		/// A double-click loads the preset under the pointer and confirms the dialog. Setting
		/// DialogResult also closes the window.
		/// </summary>
		private void SettingsPresetElement_OnMouseDown(object sender, MouseButtonEventArgs e)
		{
			// Handles double clicks only
			if (e.ClickCount < 2)
			{
				return;
			}

			var element = sender as FrameworkElement;
			var model = element.DataContext as SettingsPresetViewModel;
			if (model != null)
			{
				((ICommand)model.LoadCommand).Execute(null);
			}
			// Marking the dialog as confirmed stops OnClosed from rolling back the settings that
			// were just loaded.
			DialogResult = true;
		}

		private void OkButton_OnClick(object sender, RoutedEventArgs e)
		{
			DialogResult = true;
		}

		protected override void OnClosed(System.EventArgs e)
		{
			base.OnClosed(e);

            // If the window was cancelled ("x"-button, escape-key) we don't want to keep the current state of the settings. Restore to how they were when we opened the dialog
            if (DialogResult != true)
            {
                // Any close that was not confirmed (the close button or Escape) puts back the
                // settings that were in place when the dialog opened, including previews applied
                // while it was open.
                ViewModel.RestorePreviousSettings();
            }
		}
	}
}
