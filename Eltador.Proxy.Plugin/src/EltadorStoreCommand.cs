/*
 * Runs the BuyEltadorCommand executor whenever the CAD license raises its request to open the
 * store.
 */
using Eltador.Cad;
using Eltador.Commands;
using static Eltador.Commands.BuyEltadorCommand;

namespace Eltador.Proxy.Plugin
{
    public class EltadorStoreCommand : BaseCommand<Executor>
    {
        public EltadorStoreCommand(ICadLicense license)
        {
            license.OpenEltadorStoreRequested += OnCommandExecutionRequested;
        }
    }
}
