/*
 * Toolbar button that awaits the settings object's request to open the general settings. Title,
 * help text and icon are set once at construction, and IsEnabled is left at the base default.
 */
using Eltador.Localization;
using Eltador.Sollavex.Plugin.Toolbar;
using System.Threading.Tasks;

namespace Eltador.Sollavex.Plugin.Commands
{
    public class OpenGeneralSettingsCommand : BaseCommand
    {
        private readonly SollavexSettings _settings;

        public OpenGeneralSettingsCommand(SollavexSettings settings)
            : base(SollavexToolIds.OpenGeneralSettingsCommandId, "Eltador_GeneralSettings", CommandType.Button)
        {
            Title = Localization.Commands.GeneralSettings_Title;
            HelpText = Localization.Commands.GeneralSettings_HelpText;
            IconName = "settings.png";
            _settings = settings;
        }

        protected override async Task ExecuteAsync()
        {
            await _settings.RaiseOpenGeneralSettingsAsync();
        }
    }
}
