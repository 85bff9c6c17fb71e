using System;
using System.Linq;
using System.Windows;
using Eltador.Gui.Uploads;

namespace Eltador.Gui.Windows
{
    /// <summary>
    /// Picks the account panorama that a local panorama replaces, then replaces it.
    /// </summary>
    public partial class PanoramaReplaceWindow : InteropWindow
    {
        private readonly PanoramaViewModel _source;
        private readonly PanoramaManagementViewModel _viewModel;

        public PanoramaReplaceWindow(PanoramaViewModel source, PanoramaManagementViewModel viewModel)
        {
            _source = source;
            _viewModel = viewModel;
            InitializeComponent();
            TargetsList.ItemsSource = viewModel.Panoramas.Where(p => p != source && p.IsInCloud).ToList();
        }

        private async void Replace_OnClick(object sender, RoutedEventArgs e)
        {
            if (TargetsList.SelectedItem is not PanoramaViewModel target)
            {
                return;
            }

            ReplaceButton.IsEnabled = false;
            ModalOperation.SetModalOperation(this, new ModalOperation(Localization.Panorama.Replace_Progress_Title,
                new System.Windows.Controls.ProgressBar { IsIndeterminate = true }));
            try
            {
                await _viewModel.ReplaceAsync(_source, target);
                DialogResult = true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, ex.Message, Localization.Miscellaneous.Generic_Replace_Button, MessageBoxButton.OK, MessageBoxImage.Error);
                ReplaceButton.IsEnabled = true;
            }
            finally
            {
                ModalOperation.ClearModalOperation(this);
            }
        }
    }
}
