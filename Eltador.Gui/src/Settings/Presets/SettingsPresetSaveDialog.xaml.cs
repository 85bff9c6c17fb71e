/*
 * Binds the save dialog to its view model and closes it with a positive result once the view model
 * reports a save. The dialog also puts keyboard focus into the name field when it loads.
 */
using System.Windows.Controls.Primitives;

namespace Eltador.Gui.Settings.Presets
{
    public partial class SettingsPresetSaveDialog
    {
        public SettingsPresetSaveDialog(SettingsPresetSaveViewModel viewModel)
        {
            DataContext = viewModel;
            // Setting DialogResult on a dialog shown modally closes it, so a confirmed save ends
            // ShowDialog with true.
            viewModel.SettingPresetSaved += (sender, args) => { DialogResult = true; };
            InitializeComponent();
        }

        public SettingsPresetSaveViewModel ViewModel => (SettingsPresetSaveViewModel)DataContext;

        private void SettingsPresetSaveDialog_OnLoaded(object sender, System.Windows.RoutedEventArgs e)
        {
            // PART_EditableTextBox is the text box inside NameInput's template. If the template
            // has none, focus stays where it is.
            var inputTextBox = (System.Windows.Controls.TextBox)NameInput.Template.FindName("PART_EditableTextBox",
                NameInput);
            if(inputTextBox == null)
                return;
            inputTextBox.Focus();
        }
    }
}
