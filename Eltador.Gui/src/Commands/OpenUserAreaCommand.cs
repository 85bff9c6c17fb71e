/*
 * Opens the account settings window as the user area; its availability depends only on the host
 * not being blocked, so it stays usable with no document open.
 */
using Eltador.Commands;
using Eltador.Gui.Settings.Account;

namespace Eltador.Gui.Commands
{
    public class OpenUserAreaCommand : Command<OpenUserAreaCommand.Executor>
    {
        public OpenUserAreaCommand()
        {
            Title = Eltador.Localization.Commands.UserArea_Title;
            HelpText = Eltador.Localization.Commands.UserArea_HelpText;
            IconName = "user_area.png";
        }

        protected override void SetAvailability(object sender, System.EventArgs args)
        {
            // Overwrites IsEnabled without calling the base check, so only the host blocking state
            // matters.
            IsEnabled = !IsHostBlocked;
        }

        public class Executor : CommandExecutor
        {
            private readonly AccountSettingsWindowFactory _accountSettingsWindowFactory;

            public Executor(AccountSettingsWindowFactory accountSettingsWindowFactory)
            {
                _accountSettingsWindowFactory = accountSettingsWindowFactory;
            }

            public override void Execute()
            {
                _accountSettingsWindowFactory.Show();
            }
        }
    }
}
