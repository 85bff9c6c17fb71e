/*
 * Code-behind for the legacy-import dialog. It attaches the view model, hands the view model the
 * window's Close, and closes the window on double-click or on the close button.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Eltador.Gui.Settings.General
{
    public partial class LegacyImportWindow : InteropWindow
    {
        private LegacyImportWindowViewModel ViewModel => (LegacyImportWindowViewModel) DataContext;

        public LegacyImportWindow(LegacyImportWindowViewModel viewModel)
        {
            DataContext = viewModel;
            viewModel.WindowClose = Close;
            InitializeComponent();
        }

        private void ListBoxItem_DoubleClicked(object sender, MouseButtonEventArgs e)
        {
            // A double-click runs the import directly, with a null parameter, which the command
            // does not use.
            ViewModel.ImportCommand.Execute(null);
            Close();
        }

        private void CloseButton_OnClick(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
