/*
 * Button command that opens settings by awaiting the settings service's ShowSettingsAsync, so
 * execution completes only when that task does. Its title, help text and icon are set once from
 * localized command strings.
 */
using System.Threading.Tasks;
using Commands = Eltador.Localization.Commands;

namespace MaterialConversion
{
    public class GeneralSettingsCommand : CommandBase
    {
        private readonly SettingsService settingsService;

        public GeneralSettingsCommand(SettingsService settings) : base(CommandNames.GeneralSettingsId, "", CommandKind.Button, false)
        {
            Title = Commands.GeneralSettings_Title;
            HelpText = Commands.GeneralSettings_HelpText;
            IconName = Commands.GeneralSettings_IconName;
            settingsService = settings;
        }

        protected override async Task ExecuteAsync()
        {
            await settingsService.ShowSettingsAsync();
        }
    }
}
