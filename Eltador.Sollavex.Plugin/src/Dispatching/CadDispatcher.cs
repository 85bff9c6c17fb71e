/*
 * Wraps a WPF Dispatcher for the CAD thread so callers can run work there either synchronously or
 * as tasks. The document-scoped InvokeAsync overloads call the document's VerifyAccess inside the
 * dispatched work, while the InvokeOnAnyDocument methods skip that check. CheckAccess and
 * VerifyAccess test the calling thread itself.
 */
using Eltador.Cad.Documents;
using System;
using System.Threading.Tasks;
using System.Windows.Threading;

namespace Eltador.Sollavex.Plugin.Dispatching
{
    public class CadDispatcher : ICadDispatcher
    {
        private static string AccessErrorMessage => "Calls to the CAD must be made from the CAD thread. Use ICadDispatcher to invoke calls.";

        public Dispatcher Dispatcher { get; }
        public bool HasShutdownStarted => Dispatcher.HasShutdownStarted;

        public CadDispatcher(Dispatcher dispatcher)
        {
            Dispatcher = dispatcher;
        }

        public void Invoke(Action action)
        {
            // Dispatcher.Invoke blocks the caller until the action has run on the dispatcher
            // thread, and runs it directly when the caller is already on that thread.
            Dispatcher.Invoke(action);
        }

        public TResult Invoke<TResult>(Func<TResult> func)
        {
            return Dispatcher.Invoke(func);
        }

        public Task InvokeAsync(ICadDocument document, Action action)
        {
            // The document check runs inside the dispatched work, so a failing check faults the
            // returned task instead of throwing at the caller.
            return Dispatcher.InvokeAsync(() =>
            {
                VerifyDocument(document);
                action.Invoke();
            }).Task;
        }

        public Task<TResult> InvokeAsync<TResult>(ICadDocument document, Func<TResult> func)
        {
            return Dispatcher.InvokeAsync(() =>
            {
                VerifyDocument(document);
                return func();
            }).Task;
        }

        /// <summary>
        /// A null document makes the returned task fault with NullReferenceException. Any
        /// implementation other than SollavexDocument faults with InvalidCastException.
        /// </summary>
        private static void VerifyDocument(ICadDocument document)
        {
            if (document == null)
            {
                throw new NullReferenceException("No document provided.");
            }

            ((SollavexDocument)document).VerifyAccess();
        }

        public void InvokeOnAnyDocument(Action action)
        {
            Dispatcher.Invoke(action);
        }

        public Task InvokeOnAnyDocumentAsync(Action action)
        {
            // No document check here; the action only needs to run on the dispatcher thread.
            return Dispatcher.InvokeAsync(action).Task;
        }

        public Task<TResult> InvokeOnAnyDocumentAsync<TResult>(Func<TResult> func)
        {
            return Dispatcher.InvokeAsync(func).Task;
        }

        public bool CheckAccess()
        {
            return Dispatcher.CheckAccess();
        }

        public void VerifyAccess()
        {
            // Throws with AccessErrorMessage when called off the dispatcher thread; CheckAccess is
            // the non-throwing form.
            if (!Dispatcher.CheckAccess())
            {
                throw new InvalidOperationException(AccessErrorMessage);
            }
        }
    }
}
