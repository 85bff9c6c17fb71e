/*
 * Wraps the stereo mode setting from the current settings data as a live setting object for the
 * renderer window settings view.
 */
using Eltador.BasicTypes;
using Eltador.EltadorSettings;

namespace Eltador.Gui.Settings.RendererWindow
{
    public class DevicesSettingsViewModel
    {
        public ICurrentSingleSetting<StereoMode> StereoMode { get; }

        public DevicesSettingsViewModel(SettingsDataProvider provider)
        {
            var settingsData = provider.CurrentSettingsData;
            StereoMode = settingsData.CreateProperty<Setting.StereoMode, StereoMode>();
        }
    }
}
