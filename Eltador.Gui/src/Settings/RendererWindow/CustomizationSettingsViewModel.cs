/*
 * Exposes the window customization settings (loading screen, overlay image and anchor, icon,
 * window caption) as live setting objects created from the current settings data. It also holds a
 * bindable CustomizationEnabled flag that copies the license's exe-export feature flag. The
 * constructor reads that flag once and then subscribes weakly, so each later license change copies
 * it again. A second handler locks the caption text whenever the caption checkbox setting is
 * switched off.
 */
using Eltador.EltadorSettings;
using Eltador.License;

namespace Eltador.Gui.Settings.RendererWindow
{
    public class CustomizationSettingsViewModel : ObservableObject
    {
        /// <summary>
        /// Starts with a pipe so it can be appended to a description text to form one
        /// OpenFileDialog filter entry, giving "description|*.png;*.jpg;*.jpeg;*.gif;*.bmp".
        /// </summary>
        public const string ImageFormatExtensions = "|*.png;*.jpg;*.jpeg;*.gif;*.bmp";

        private readonly ILicenseLogic _licenseLogic;

        private bool _customizationEnabled;

        public ICurrentSingleSetting<string> CustomLoadingScreenFile { get; }
        public ICurrentSingleSetting<string> CustomUiOverlayFile { get; }
        public ICurrentSingleSetting<int> CustomUiOverlayAnchor { get; }
        public ICurrentSingleSetting<string> CustomIconFile { get; }
        public ICurrentSingleSetting<bool> CustomWindowCaptionEnabled { get; }
        public ICurrentSingleSetting<string> CustomWindowCaption { get; }

        public CustomizationSettingsViewModel(SettingsDataProvider provider, ILicenseLogic licenseLogic)
        {
            _licenseLogic = licenseLogic;
            // Takes the current license state before subscribing, so the flag is correct even if
            // the license never changes afterwards.
            CustomizationEnabled = licenseLogic.IsFeatureExeExportAvailable;

            var settingsData = provider.CurrentSettingsData;
            CustomLoadingScreenFile = settingsData.CreateProperty<Setting.CustomLoadingScreenFile, string>();
            CustomUiOverlayFile = settingsData.CreateProperty<Setting.CustomUiOverlayFile, string>();
            CustomUiOverlayAnchor = settingsData.CreateProperty<Setting.CustomUiOverlayAnchor, int>();
            CustomIconFile = settingsData.CreateProperty<Setting.CustomIconFile, string>();
            CustomWindowCaptionEnabled = settingsData.CreateProperty<Setting.CustomWindowCaptionEnabled, bool>();
            CustomWindowCaption = settingsData.CreateProperty<Setting.CustomWindowCaption, string>();

            //handler to update License availability
            System.ComponentModel.PropertyChangedEventManager.AddHandler(licenseLogic,
                LicenseLogic_PropertyChanged,
                nameof(ILicenseLogic.IsFeatureExeExportAvailable));
            //handler to disable custom title string when enable checkbox is disabled
            CustomWindowCaptionEnabled.PropertyChanged += (sender, e) =>
            {
                // Runs only when the checkbox setting changes. It passes true as the lock flag
                // when the checkbox is off, together with the caption's current value.
                CustomWindowCaption.SetLockedState(!CustomWindowCaptionEnabled.ActiveValue,
                    CustomWindowCaption.ActiveValue);
            };
        }

        /// <summary>
        /// Subscribed only for the IsFeatureExeExportAvailable property, so it re-reads just that
        /// flag rather than inspecting the event arguments.
        /// </summary>
        private void LicenseLogic_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            CustomizationEnabled = _licenseLogic.IsFeatureExeExportAvailable;
        }

        /// <summary>
        /// Set through SetProperty so bindings are notified when the license flag is copied in.
        /// </summary>
        public bool CustomizationEnabled
        {
            get { return _customizationEnabled; }
            set { SetProperty(ref _customizationEnabled, value); }
        }
    }
}
