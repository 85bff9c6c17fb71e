/*
 * Dispatcher wrapper for CAD calls; it only supplies the message that VerifyAccess throws when
 * called off the dispatcher's thread.
 */
using System.Windows.Threading;

namespace Eltador
{
    public class CadDispatcher : DispatcherWrapper, ICadDispatcher
    {
        protected override string AccessErrorMessage => "Calls to the CAD must be made from the CAD thread. Use ICadDispatcher to invoke calls.";

        public CadDispatcher(Dispatcher dispatcher) : base(dispatcher)
        {
        }
    }
}
