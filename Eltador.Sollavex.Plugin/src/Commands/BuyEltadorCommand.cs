/*
 * Toolbar button that awaits the license object's request to open the store. Its text and icon are
 * set once, and IsEnabled is never set here, so it keeps the base default.
 */
using Eltador.Localization;
using Eltador.Sollavex.Plugin.Toolbar;
using System.Threading.Tasks;

namespace Eltador.Sollavex.Plugin.Commands
{
    public class BuyEltadorCommand : BaseCommand
    {
        private readonly SollavexLicense _license;

        public BuyEltadorCommand(SollavexLicense license)
            : base(SollavexToolIds.BuyEltadorCommandId, "Eltador_BuyEltador", CommandType.Button)
        {
            Title = Localization.Commands.BuyEltador_Title;
            HelpText = Localization.Commands.BuyEltador_HelpText;
            IconName = "shop.png";
            _license = license;
        }

        protected override async Task ExecuteAsync()
        {
            await _license.RaiseOpenEltadorStoreAsync();
        }
    }
}
