/*
 * Joins a setting name and its value with a single space into a renderer command string.
 */
namespace Eltador.RendererApi
{
    public static class RendererSettingsCommandHelper
    {
        public static string ParseAsCommand(string rendererSetting, string settingValue)
        {
            return rendererSetting + " " + settingValue;
        }
    }
}
