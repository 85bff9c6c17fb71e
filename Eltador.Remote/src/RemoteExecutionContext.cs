/*
 * Declares a proxy type for IRemoteExecutionContext and a static hook that registers it with a
 * configurator.
 */
using Eltador.Remote;

namespace Eltador.Remote
{
    public class RemoteExecutionContext : RemoteProxy<IRemoteExecutionContext>, IRemoteExecutionContext
    {
        public static void Configure(IRemoteLogicConfigurator logic)
        {
            logic.DefineType<IRemoteExecutionContext, RemoteExecutionContext>().Factory();
        }
    }
}
