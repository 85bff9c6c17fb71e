/*
 * Runs the OpenGeneralSettingsCommand executor whenever the CAD settings raise their request to
 * open the general settings dialog.
 */
using Eltador.Cad;
using Eltador.Commands;
using static Eltador.Gui.Commands.OpenGeneralSettingsCommand;

namespace Eltador.Proxy.Plugin
{
    public class GeneralSettingsCommand : BaseCommand<Executor>
    {
        public GeneralSettingsCommand(ICadSettings settings)
        {
            settings.OpenGeneralSettingsDialogRequested += OnCommandExecutionRequested;
        }
    }
}
