/*
 * Supplies the culture the plugin should use for its language.
 */
using System.Globalization;

namespace Eltador.Settings
{
    public interface ILanguageSettingProvider
    {
        CultureInfo GetPluginLanguage();
    }
}
