/*
 * Toolbar button that awaits the about-dialog object's request to open the dialog. Title, help
 * text and icon are fixed at construction, and IsEnabled is left at its default.
 */
using Eltador.Localization;
using Eltador.Sollavex.Plugin.Toolbar;
using System.Threading.Tasks;

namespace Eltador.Sollavex.Plugin.Commands
{
    public class OpenAboutCommand : BaseCommand
    {
        private readonly SollavexAboutDialog _aboutDialog;

        public OpenAboutCommand(SollavexAboutDialog aboutDialog)
            : base(SollavexToolIds.OpenAboutCommandId, "Eltador_AboutEltador", CommandType.Button)
        {
            Title = Localization.Commands.About_Title;
            HelpText = Localization.Commands.About_HelpText;
            IconName = "about.png";
            _aboutDialog = aboutDialog;
        }

        protected override async Task ExecuteAsync()
        {
            await _aboutDialog.RaiseOpenAboutDialogAsync();
        }
    }
}
