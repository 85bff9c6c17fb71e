using System.Linq;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using Eltador.Core.Gui;
using Eltador.Gui.Assets;
using Eltador.Gui.Renderer;
using Xceed.Wpf.Toolkit;

namespace Eltador.Gui.RendererAssetLibrary
{
    /// <summary>
    /// Interaction logic for AssetInstanceGroupPanel.xaml
    /// </summary>
    public partial class AssetInstanceGroupPanel
    {
        #region Static Properties
        /// <summary>
        /// Command used to reset a custom material data to the default state.
        /// </summary>
        public static RoutedUICommand ResetCommand { get; } = new RoutedUICommand(Localization.Miscellaneous.Generic_ResetToDefault, "Reset", typeof(AssetInstanceGroupPanel));

        /// <summary>
        /// Command used to reset all instances of a selected asset group back to their default state.
        /// </summary>
        public static RoutedUICommand ResetAllCommand { get; } = new RoutedUICommand(Localization.Miscellaneous.Generic_ResetAllToDefault, "ResetAll", typeof(AssetInstanceGroupPanel));

        /// <summary>
        /// A converter between <see cref="int"/> values and nullable <see cref="int"/> values that skips the binding operation when the index would change to a negative number.
        /// This is necessary because some UI elements use negative index values as intermediary values, prior restoring a valid default index value
        /// </summary>
        public static IValueConverter SelectiveAssetIndexConverterInstance { get; } = new SelectiveAssetIndexConverter();

        /// <summary>
        /// A converter between <see cref="int"/> values and nullable <see cref="int"/> values that skips the binding operation when the index would change to a negative number.
        /// This is necessary because some UI elements use negative index values as intermediary values, prior restoring a valid default index value
        /// </summary>
        private class SelectiveAssetIndexConverter : IValueConverter
        {
            /// <inheritdoc />
            public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                // Source-to-target passes through untouched; only the target-to-source direction
                // filters negative indices.
                return value;
            }

            /// <inheritdoc />
            public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                if (value is int newIndex)
                {
                    if (newIndex >= 0)
                    {
                        return newIndex;
                    }
                }

                // Returning Binding.DoNothing leaves the source index unchanged, so a temporary -1
                // from the selector never reaches the view model; non-int values are dropped the
                // same way.
                return Binding.DoNothing;
            }
        }
        #endregion

        #region Initialization
        /// <summary>
        /// Initializes a new instance of the <see cref="AssetInstanceGroupPanel"/> class.
        /// </summary>
        public AssetInstanceGroupPanel()
        {
            InitializeComponent();
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets the asset selection view model this panel is bound to.
        /// </summary>
        private AssetSelectionViewModel ViewModel => (AssetSelectionViewModel)DataContext;
        #endregion

        #region Methods
        private void Reset_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Reset is also offered for multi-value entries, so instances that differ can be
            // brought back to one default even when none counts as customized.
            e.CanExecute = e.Parameter is IAssetMaterialCustomizationViewModel mvm && (mvm.IsCustomized || mvm.IsMultiValue);
        }

        private void Reset_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            ((IAssetMaterialCustomizationViewModel)e.Parameter).ResetData(false);
        }

        private void ResetAll_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Enabled only when at least one customization in the group is customized; an empty
            // group disables the command.
            e.CanExecute = e.Parameter is AssetInstanceGroupEditingViewModel vm && vm.Any(g => g.IsCustomized);
        }

        private void ResetAll_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            ((AssetInstanceGroupEditingViewModel)e.Parameter).ResetCustomizations();
        }

        private void NavigateBack_Click(object sender, RoutedEventArgs e)
        {
            // Passing null leaves group editing and returns the panel to the asset list.
            ViewModel.EditGroup(null);
        }

        private void OpenContextMenu(object sender, RoutedEventArgs e)
        {
            var button = (FrameworkElement)sender;
            var contextMenu = button.ContextMenu;
            // A context menu opened from code has no placement target of its own, so it is
            // anchored to the clicked element before being shown.
            contextMenu.PlacementTarget = button;
            contextMenu.IsOpen = true;
        }

        private void SelectiveAssetSelector_Loaded(object sender, RoutedEventArgs e)
        {
            var selector = sender as VariantSelector;
            var viewModel = selector.DataContext as SelectiveAssetCustomizationViewModel;
            // -1 shows no selection when the grouped instances hold differing variants; otherwise
            // the shared active index is shown. The ConvertBack filter keeps this -1 from being
            // written back.
            selector.SelectedIndex = viewModel.IsMultiValue ? -1 : viewModel.SelectedIndex.ActiveValue;
        }

        private void ColorPicker_Opened(object sender, RoutedEventArgs e)
        {
            // Changes are suppressed while the picker is open, so previewing colours does not push
            // each intermediate value; ColorPicker_Closed must always clear the flag, or later
            // edits stay suppressed.
            ViewModel.ActiveGroup.Customizations.SuppressChanges = true;
        }

        private void ColorPicker_Closed(object sender, RoutedEventArgs e)
        {
            ViewModel.ActiveGroup.Customizations.SuppressChanges = false;
        }

        /// <summary>
        /// async void is needed for an event handler, so any exception must be caught here; an
        /// escaping one would reach the dispatcher and could end the process.
        /// </summary>
        private async void VariantSelector_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            try
            {
                var selector = sender as VariantSelector;

                // A null item comes from cleared or intermediate selections, which must not
                // trigger a variant switch.
                if(selector.SelectedItem != null)
                {
                    await ViewModel.ActiveGroup.SwitchVariantAsync();
                }
            }
            catch
            {
                // Every failure, whatever its cause, is reported with the same library access
                // error message.
                RendererWindowHostMessageBox.Show(Localization.Assets.Library_AccessError_Local_Body, Localization.Assets.Library_OfflineAssets_DownloadFailed_Title, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK, MessageBoxOptions.None);
            }
        }
        #endregion
    }
}
