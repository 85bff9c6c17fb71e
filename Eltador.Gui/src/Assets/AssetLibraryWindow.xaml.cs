using System;
using System.ComponentModel;
using System.Windows;

namespace Eltador.Gui.Assets
{
    /// <summary>
    /// The asset library: search, category and tags filter the assets of the library; clicking a variant places it.
    /// </summary>
    public partial class AssetLibraryWindow : InteropWindow
    {
        private readonly AssetLibraryViewModel _viewModel;
        private readonly ILogger _logger;

        public AssetLibraryWindow(AssetLibraryViewModel viewModel, ILogger logger)
        {
            _viewModel = viewModel;
            _logger = logger;
            InitializeComponent();
            DataContext = viewModel;

            Loaded += (_, _) => Refresh();
            // Search text, category and checked tags re-run the query.
            viewModel.Filter.PropertyChanged += (_, e) =>
            {
                if (e.PropertyName != nameof(AssetLibraryFilterState.Tags))
                {
                    Refresh();
                }
            };
        }

        private async void Refresh()
        {
            try
            {
                await _viewModel.RefreshAsync();
            }
            catch (OperationCanceledException)
            {
                // A newer query replaced this one.
            }
            catch (Exception ex)
            {
                _logger.LogException(ex);
                MessageBox.Show(this, Localization.Assets.Library_AccessError_Remote_Body, Localization.Assets.Library_AccessError_Title, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// A category of the last answer, or all categories (no data context of a category).
        /// </summary>
        private void Category_Click(object sender, RoutedEventArgs e)
        {
            _viewModel.Filter.SelectedCategory = (((FrameworkElement)sender).DataContext as QueryGroupSnapshot)?.Id;
        }

        private async void Variant_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                await _viewModel.PlaceAsync((VariantViewModel)((FrameworkElement)sender).DataContext);
            }
            catch (Eltador.License.InactiveLicenseException)
            {
                MessageBox.Show(this, Localization.Licensing.WindowLicense_StatusPending_Body, Localization.Assets.Library_Title, MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
            catch (Exception ex)
            {
                _logger.LogException(ex);
                MessageBox.Show(this, Localization.Assets.Placement_Error_Body, Localization.Assets.Library_Title, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
    }
}
