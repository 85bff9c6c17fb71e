/*
 * Exposes the input-related settings for a settings page. The constructor reads the provider's
 * current settings data once and wraps each input setting as a float or bool BindableSetting for
 * views to bind to. The screenshot hotkey view model comes from the caller and is exposed
 * unchanged.
 */
using Eltador.EltadorSettings;
using Eltador.Gui;
using Eltador.Gui.Hotkeys;

namespace Eltador.Gui.Settings.General
{
    public class InputSettingsViewModel : SettingsPageViewModelBase, ISettingsPageViewModel
    {
        public InputSettingsViewModel(ISettingsDataProvider provider, HotKeyViewModel screenshotHotKeyViewModel)
        {
            ScreenshotHotKeyViewModel = screenshotHotKeyViewModel;

            // The title comes from the localization resources and is fixed at construction.
            DisplayName = Localization.GeneralSettings.Input_Title;
            // All bindings below are created against this one settings data object, which is read
            // once here.
            var settingsData = provider.CurrentSettingsData;

            // Each BindTo call pairs a Setting key type with a value type that matches the
            // property it fills: float for speeds, smoothing and spectator size, and bool for the
            // inversion flags.
            MouseSpeedMultiplier = settingsData.BindTo<Setting.MouseSpeedMultiplier, float>();
            MouseSmoothing = settingsData.BindTo<Setting.MouseSmoothing, float>();
            MoveSpeedMultiplier = settingsData.BindTo<Setting.MoveSpeedMultiplier, float>();
            CameraMovementSmoothing = settingsData.BindTo<Setting.CameraMovementSmoothing, float>();
            MouseInvertX = settingsData.BindTo<Setting.MouseInvertX, bool>();
            MouseInvertY = settingsData.BindTo<Setting.MouseInvertY, bool>();
            GamepadInvertY = settingsData.BindTo<Setting.GamepadInvertY, bool>();
            SpaceMouseInvert = settingsData.BindTo<Setting.SpaceMouseInvert, bool>();
            SpectatorHeight = settingsData.BindTo<Setting.SpectatorHeight, float>();
            SpectatorWidth = settingsData.BindTo<Setting.SpectatorWidth, float>();
        }

        public HotKeyViewModel ScreenshotHotKeyViewModel { get; }
        public string DisplayName { get; }
        public BindableSetting<float> MouseSpeedMultiplier { get; }
        public BindableSetting<float> MouseSmoothing { get; }
        public BindableSetting<float> MoveSpeedMultiplier { get; }
        public BindableSetting<float> CameraMovementSmoothing { get; }
        public BindableSetting<bool> MouseInvertX { get; }
        public BindableSetting<bool> MouseInvertY { get; }
        public BindableSetting<bool> GamepadInvertY { get; }
        public BindableSetting<bool> SpaceMouseInvert { get; }
        public BindableSetting<float> SpectatorHeight { get; }
        public BindableSetting<float> SpectatorWidth { get; }
    }
}
