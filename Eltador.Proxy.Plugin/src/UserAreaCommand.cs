/*
 * Forwards the license's request to open the user area to the BaseCommand handler typed with
 * OpenUserAreaCommand's executor.
 */
using Eltador.Cad;
using Eltador.Commands;
using Eltador.Gui.Commands;

namespace Eltador.Proxy.Plugin
{
    public class UserAreaCommand : BaseCommand<OpenUserAreaCommand.Executor>
    {
        public UserAreaCommand(ICadLicense license)
        {
            license.OpenUserAreaRequested += OnCommandExecutionRequested;
        }
    }
}
