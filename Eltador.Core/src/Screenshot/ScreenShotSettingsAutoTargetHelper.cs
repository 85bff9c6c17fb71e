/*
 * Reads the ScreenshotAutoFolder setting: if present, outputs its value with null turned into an
 * empty string and returns true; otherwise outputs null and returns false.
 */
using Eltador.EltadorSettings;
using static Eltador.EltadorSettings.Setting;

namespace Eltador.Screenshot
{
	public static class ScreenShotSettingsAutoTargetHelper
	{
		public static bool TryGetScreenshotAutoFolder(SettingsData settings, out string targetFolder)
		{
			if (settings.TryGetValue<ScreenshotAutoFolder>(out var setting))
			{
				targetFolder = setting.Value ?? string.Empty;
				return true;
			}
			targetFolder = null;
			return false;
		}
	}
}
