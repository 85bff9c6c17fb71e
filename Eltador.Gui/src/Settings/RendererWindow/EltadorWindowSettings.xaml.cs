/*
 * Code-behind for the renderer window settings window. It holds the view models the XAML binds to
 * and saves the general settings when the window closes. The whole window is disabled while a
 * screenshot, batch render or video capture runs, or while a view export is in progress. Two weak
 * property-change subscriptions feed UpdateIsEnabled, which recomputes IsEnabled from both states
 * on the UI dispatcher. The remaining handlers serve controls: SelectImage picks a file for the
 * string setting in the clicked element's DataContext, the anchor radio buttons map their
 * AnchorPoint tags to the overlay anchor setting, and the apply-default command resets the
 * DataContext setting.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using Eltador.BasicTypes;
using Eltador.Core.Gui.ClickTracking;
using Eltador.EltadorSettings;
using Eltador.Gui.ValueConverter;
using Eltador.Localization;
using Eltador.Renderer;
using Eltador.ViewManagement;
using Microsoft.Win32;

namespace Eltador.Gui.Settings.RendererWindow
{
    /// <summary>
    /// Interaction logic for EltadorWindowSettings.xaml
    /// </summary>
    public partial class EltadorWindowSettings : InteropWindow
    {
        private readonly IApiCaptureState _apiCaptureState;
        private readonly ISettingsDataProvider _settingsDataProvider;
        private readonly IViewExportManager _viewExportManager;
        /// <summary>
        /// Cached result of the last capture state check. The capture handler writes it and
        /// UpdateIsEnabled reads it, so an export change alone does not lift a capture lock.
        /// </summary>
        private bool _captureProcessIsLockingSettings;

        public CustomizationSettingsViewModel CustomizationSettingsViewModel { get; }
        public Gui.Renderer.LoadingWindowViewModel LoadingWindowViewModel { get; }
        public IEltadorWindowCaptionManager CaptionManager { get; }
        public InputSettingsViewModel InputSettingsViewModel { get; }
        public DevicesSettingsViewModel DevicesSettingsViewModel { get; }
        public PreferencesSettingsViewModel PreferencesSettingsViewModel { get; }

        public EltadorWindowSettings(CustomizationSettingsViewModel customizationSettingsViewModel,
            Gui.Renderer.LoadingWindowViewModel loadingWindowViewModel,
            IEltadorWindowCaptionManager captionManager,
            IApiCaptureState apiCaptureState,
            InputSettingsViewModel inputSettingsViewModel,
            DevicesSettingsViewModel devicesSettingsViewModel,
            PreferencesSettingsViewModel preferencesSettingsViewModel,
            ISettingsDataProvider settingsDataProvider,
            IViewExportManager viewExportManager)
        {
            CustomizationSettingsViewModel = customizationSettingsViewModel;
            LoadingWindowViewModel = loadingWindowViewModel;
            CaptionManager = captionManager;
            _apiCaptureState = apiCaptureState;
            InputSettingsViewModel = inputSettingsViewModel;
            DevicesSettingsViewModel = devicesSettingsViewModel;
            PreferencesSettingsViewModel = preferencesSettingsViewModel;
            _settingsDataProvider = settingsDataProvider;
            _viewExportManager = viewExportManager;

            ActivateOwnerOnClosed = true;
            PropertyChangedEventManager.AddHandler(_apiCaptureState, ApiCaptureState_OnPropertyChanged,
                nameof(IApiCaptureState.State));
            // The whole window is also disabled while a view export runs; both handlers write
            // IsEnabled from both states, so neither lock lifts the other.
            PropertyChangedEventManager.AddHandler(_viewExportManager, ViewExportManager_OnPropertyChanged,
                nameof(IViewExportManager.IsExportInProgress));
            // The components are loaded before IsEnabled is set. The capture flag starts false, so
            // only a running export disables the window at this point.
            InitializeComponent();
            IsEnabled = !_viewExportManager.IsExportInProgress;
        }

        protected override void OnClosed(EventArgs e)
        {
            // Settings are saved before base.OnClosed runs, so they are stored even if closing
            // logic further down the chain depends on them.
            _settingsDataProvider.SaveGeneralSettings();
            base.OnClosed(e);
        }

        private void ApiCaptureState_OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only these three capture states lock the window; any other state clears the lock.
            // For example, a change from CaptureVideo to a non-capture state sets the flag to
            // false and re-enables the window unless an export is running.
            var captureProcessIsLockingSettings = false;
            switch (_apiCaptureState.State)
            {
                case CaptureStates.CaptureScreenshot:
                case CaptureStates.BatchRendering:
                case CaptureStates.CaptureVideo:
                    captureProcessIsLockingSettings = true;
                    break;
            }

            _captureProcessIsLockingSettings = captureProcessIsLockingSettings;
            UpdateIsEnabled();
        }

        private void ViewExportManager_OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            UpdateIsEnabled();
        }

        private void UpdateIsEnabled()
        {
            // The capture state and the export can change on another thread, so the update is
            // sent to the UI thread.
            Dispatcher.InvokeAsync(() =>
            {
                // Both locks are checked together. If the capture flag is false but an export is
                // running, the window stays disabled.
                IsEnabled = !_captureProcessIsLockingSettings && !_viewExportManager.IsExportInProgress;
            });
        }

        private void SelectImage(object sender, RoutedEventArgs e)
        {
            // Expects the DataContext of the element that raised the event to be a string setting.
            // The same handler serves every image-file row.
            var obj = (ICurrentSingleSetting<string>) ((DependencyObject) e.OriginalSource).GetValue(DataContextProperty);
            // The filter is chosen by reference identity. The icon setting gets the .ico filter
            // and every other setting gets the image formats.
            var filter = ReferenceEquals(obj, CustomizationSettingsViewModel.CustomIconFile)
                ? RendererWindowSettings.Customisation_IconFiles + "|*.ico"
                : RendererWindowSettings.Customisation_ImageFiles + "|*.png;*.jpg;*.jpeg;*.gif;*.bmp";
            string initialDir;
            var fileName = string.Empty;
            // Path methods can throw on malformed stored paths, so any failure falls back to an
            // empty start folder. If the stored value is "C:\gone\logo.png" and the folder is
            // missing, initialDir becomes empty and fileName stays "logo.png". A null value gives
            // a null directory, which Directory.Exists rejects.
            try
            {
                initialDir = Path.GetDirectoryName(obj.ActiveValue);
                fileName = Path.GetFileName(obj.ActiveValue);
                if (!Directory.Exists(initialDir)) initialDir = string.Empty;
            }
            catch (Exception)
            {
                initialDir = string.Empty;
            }

            var dialog = new OpenFileDialog
            {
                Filter = filter,
                FilterIndex = 0,
                Multiselect = false,
                InitialDirectory = initialDir,
                FileName = fileName
            };
            // The setting is written only when the dialog returns true; a cancel leaves it
            // unchanged.
            if (dialog.ShowDialog(this) == true) obj.SerializedValue = dialog.FileName;

            // Marks the routed event as handled so it does not bubble further.
            e.Handled = true;
        }

        private void AnchorPointRadioButton_OnLoaded(object sender, RoutedEventArgs e)
        {
            var radioButton = (RadioButton) e.Source;
            // Each radio button's Tag holds its AnchorPoint. The converter places the button at
            // that corner or edge, and the button is checked when the anchor matches the stored
            // int.
            var anchorPoint = (AnchorPoint) radioButton.Tag;
            radioButton.HorizontalAlignment = AnchorPointToAlignmentConverter.ConvertToHorizontal(anchorPoint);
            radioButton.VerticalAlignment = AnchorPointToAlignmentConverter.ConvertToVertical(anchorPoint);
            radioButton.IsChecked = (int) anchorPoint == CustomizationSettingsViewModel.CustomUiOverlayAnchor.ActiveValue;
        }

        private void AnchorPointRadioButton_OnChecked(object sender, RoutedEventArgs e)
        {
            var anchorPoint = (AnchorPoint) ((RadioButton) e.Source).Tag;
            // The anchor is stored as its int value, which matches the comparison in the Loaded
            // handler.
            CustomizationSettingsViewModel.CustomUiOverlayAnchor.SerializedValue = (int) anchorPoint;
        }

        private void AnchorPointRadioButton_GenerateClickTrackingId(object sender, GenerateIdEventArgs e)
        {
            // The click-tracking id is the anchor's text, so each radio button reports a distinct
            // id.
            e.Id = ((RadioButton) sender).Tag.ToString();
            e.Handled = true;
        }

        private void ApplyDefaultValue_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // The command is disabled when the DataContext is not a setting or the setting cannot
            // be reset to its default.
            e.CanExecute = ((DependencyObject) e.OriginalSource).GetValue(DataContextProperty) is ICurrentSingleSetting setting &&
                           setting.CanSetToDefault;
        }

        /// <summary>
        /// Relies on CanExecute having confirmed the DataContext is a resettable setting, so the
        /// cast does not check the type again.
        /// </summary>
        private void ApplyDefaultValue_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            ((ICurrentSingleSetting) ((DependencyObject) e.OriginalSource).GetValue(DataContextProperty)).SetToDefault();
            e.Handled = true;
        }
    }
}
