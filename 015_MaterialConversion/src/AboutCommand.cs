/*
 * Button command that awaits a refresh on the notifier handed to its constructor when executed.
 * Its title, help text and icon are read once from localized command strings.
 */
using System.Threading.Tasks;
using Commands = Eltador.Localization.Commands;

namespace MaterialConversion
{
    public class AboutCommand : CommandBase
    {
        private readonly RefreshNotifier refreshNotifier;

        public AboutCommand(RefreshNotifier notifier) : base(CommandNames.AboutEltadorId, "", CommandKind.Button, false)
        {
            Title = Commands.About_Title;
            HelpText = Commands.About_HelpText;
            IconName = Commands.About_IconName;
            refreshNotifier = notifier;
        }

        protected override async Task ExecuteAsync()
        {
            await refreshNotifier.RefreshAsync();
        }
    }
}
