/*
 * Button command that awaits the license notifier's activation event when executed. The notifier
 * is supplied by the caller and kept for the command's lifetime. Its title, help text and icon are
 * read once from localized command strings.
 */
using System.Threading.Tasks;
using Commands = Eltador.Localization.Commands;

namespace MaterialConversion
{
    public class BuyEltadorCommand : CommandBase
    {
        private readonly LicenseNotifier licenseNotifier;

        public BuyEltadorCommand(LicenseNotifier notifier) : base(CommandNames.BuyEltadorId, "", CommandKind.Button, false)
        {
            Title = Commands.BuyEltador_Title;
            HelpText = Commands.BuyEltador_HelpText;
            IconName = Commands.BuyEltador_IconName;
            licenseNotifier = notifier;
        }

        protected override async Task ExecuteAsync()
        {
            await licenseNotifier.RaiseActivatedAsync();
        }
    }
}
