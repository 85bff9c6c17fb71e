/*
 * Wraps a WPF Dispatcher in DispatcherWrapper and supplies the message used when a caller lacks
 * access to the UI thread.
 */
using System.Windows.Threading;
using Eltador.Execution;

namespace Eltador
{
    public class EltadorUiDispatcher : DispatcherWrapper, IEltadorUiDispatcher
    {
        protected override string AccessErrorMessage =>
            @"Calls to Eltador must be made from the UI thread. Use IEltadorUiDispatcher to invoke calls.";

        public EltadorUiDispatcher(Dispatcher dispatcher) : base(dispatcher)
        {
        }
    }
}
