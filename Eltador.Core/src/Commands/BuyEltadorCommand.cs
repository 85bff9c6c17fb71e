/*
 * Toolbar command that opens the store page in the active language. Its toolbar visibility follows
 * whether the license can be upgraded and is recomputed whenever the selected license changes. It
 * is enabled unless the host is blocked.
 */
using System;
using Eltador.EltadorSettings.Localization;
using Eltador.Execution;
using Eltador.License;
using Eltador.Localization;

namespace Eltador.Commands
{
    public class BuyEltadorCommand : Command<BuyEltadorCommand.Executor>
    {
        public BuyEltadorCommand(IEltadorLicense license)
        {
            Title = Eltador.Localization.Commands.BuyEltador_Title;
            HelpText = Eltador.Localization.Commands.BuyEltador_HelpText;
            IconName = "shop.png";

            // This handler refreshes visibility on later license switches, while the assignment
            // after it sets the state at construction.
            license.SelectedLicenseChanged += (sender, args) =>
            {
                IsVisibleInToolbar = license.CanBeUpgraded();
            };

            IsVisibleInToolbar = license.CanBeUpgraded();
        }

        protected override void SetAvailability(object sender, EventArgs args)
        {
            IsEnabled = !IsHostBlocked;
        }

        public class Executor : CommandExecutor
        {
            private readonly IProcessProvider _processProvider;
            private readonly ILanguagesProvider _languagesProvider;

            public Executor(IProcessProvider processProvider, ILanguagesProvider languagesProvider) : base()
            {
                _processProvider = processProvider;
                _languagesProvider = languagesProvider;
            }

            public override void Execute()
            {
                // The link is built from the language active when the command runs, so a language
                // switch applies to the next run.
                _processProvider.Start(ExternalLinks.EltadorStoreToolbar(_languagesProvider.ActiveLanguage));
            }

        }
    }
}
