/*
 * Toolbar button that awaits the license object's request to open the user area. Text and icon are
 * set once, and IsEnabled is left at its default.
 */
using Eltador.Localization;
using Eltador.Sollavex.Plugin.Toolbar;
using System.Threading.Tasks;

namespace Eltador.Sollavex.Plugin.Commands
{
    public class OpenUserAreaCommand : BaseCommand
    {
        private readonly SollavexLicense _license;

        public OpenUserAreaCommand(SollavexLicense license)
            : base(SollavexToolIds.OpenUserAreaCommandId, "Eltador_UserArea", CommandType.Button)
        {
            Title = Localization.Commands.UserArea_Title;
            HelpText = Localization.Commands.UserArea_HelpText;
            IconName = "user_area.png";
            _license = license;
        }

        protected override async Task ExecuteAsync()
        {
            await _license.RaiseOpenUserAreaAsync();
        }
    }
}
