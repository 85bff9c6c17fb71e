/*
 * Collects the renderer input settings as live setting objects created from the current settings
 * data. These cover mouse and movement speed and smoothing, mouse and gamepad axis inversion,
 * space mouse use, and spectator size. It also exposes the injected view model for the screenshot
 * hotkey. Each property is assigned once in the constructor and never replaced, so bindings always
 * stay attached to the same objects.
 */
using Eltador.EltadorSettings;
using Eltador.Gui.Hotkeys;

namespace Eltador.Gui.Settings.RendererWindow
{
    public class InputSettingsViewModel
    {
        /// <summary>
        /// Taken from the constructor rather than created from the settings data like the other
        /// members.
        /// </summary>
        public HotKeyViewModel ScreenshotHotKeyViewModel { get; }

        public ICurrentSingleSetting<float> MouseSpeedMultiplier { get; }
        public ICurrentSingleSetting<float> MouseSmoothing { get; }
        public ICurrentSingleSetting<float> MoveSpeedMultiplier { get; }
        public ICurrentSingleSetting<float> CameraMovementSmoothing { get; }
        public ICurrentSingleSetting<bool> MouseInvertX { get; }
        public ICurrentSingleSetting<bool> MouseInvertY { get; }
        public ICurrentSingleSetting<bool> GamepadInvertY { get; }
        public ICurrentSingleSetting<bool> UseSpaceMouse { get; }
        public ICurrentSingleSetting<float> SpectatorHeight { get; }
        public ICurrentSingleSetting<float> SpectatorWidth { get; }

        public InputSettingsViewModel(SettingsDataProvider provider, HotKeyViewModel screenshotHotKeyViewModel)
        {
            ScreenshotHotKeyViewModel = screenshotHotKeyViewModel;

            // The settings data is read once, and all ten settings are created from the same
            // instance.
            ObservableSettingsData settingsData = provider.CurrentSettingsData;
            MouseSpeedMultiplier = settingsData.CreateProperty<Setting.MouseSpeedMultiplier, float>();
            MouseSmoothing = settingsData.CreateProperty<Setting.MouseSmoothing, float>();
            MoveSpeedMultiplier = settingsData.CreateProperty<Setting.MoveSpeedMultiplier, float>();
            CameraMovementSmoothing = settingsData.CreateProperty<Setting.CameraMovementSmoothing, float>();
            MouseInvertX = settingsData.CreateProperty<Setting.MouseInvertX, bool>();
            MouseInvertY = settingsData.CreateProperty<Setting.MouseInvertY, bool>();
            GamepadInvertY = settingsData.CreateProperty<Setting.GamepadInvertY, bool>();
            UseSpaceMouse = settingsData.CreateProperty<Setting.UseSpaceMouse, bool>();
            SpectatorHeight = settingsData.CreateProperty<Setting.SpectatorHeight, float>();
            SpectatorWidth = settingsData.CreateProperty<Setting.SpectatorWidth, float>();
        }
    }
}
