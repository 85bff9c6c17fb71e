/*
 * Queues CAD work on a manually driven dispatcher and dispatches it when the application raises
 * AfterPendingUpdate. The any-document overloads forward straight to the base InvokeAsync, while
 * the document overloads wrap the work so the document is checked inside the dispatched call, just
 * before the work runs. Disposal unhooks the event handler.
 */
using Eltador.Cad.Documents;
using Eltador.Threading;
using Eltador.Sollavex.Plugin.Api;
// The plug-in's own Dispatching.CadDispatcher (WPF) shares the name; this one is 042's queued dispatcher.
using ThreadingCadDispatcher = Eltador.Threading.CadDispatcher;

namespace Eltador.Sollavex.Plugin.Dispatching;

public class SollavexCadDispatcher : ThreadingCadDispatcher, ISollavexCadDispatcher
{
    private readonly IWrappedApplicationEvents _applicationEvents;

    public SollavexCadDispatcher(IWrappedApplicationEvents applicationEvents,
        IOperatingSystemDispatcher internalDispatcher, ILogger logger) : base(internalDispatcher,
        DispatchMode.Manual, new DispatchQueue(), logger)
    {
        _applicationEvents = applicationEvents;
        applicationEvents.AfterPendingUpdate += AfterPendingUpdate;
    }

    public Task InvokeOnAnyDocumentAsync(Action action, DispatchSource dispatchSource)
    {
        return InvokeAsync(action, dispatchSource);
    }

    public Task InvokeAsync(ICadDocument document, Action action, DispatchSource dispatchSource)
    {
        return InvokeAsync(InternalAction, dispatchSource);

        void InternalAction()
        {
            // The check runs when the queued call executes, not when InvokeAsync is called, so a
            // null or unsupported document stops the action there.
            VerifyDocument(document);
            
            action();
        }
    }

    public Task<T> InvokeOnAnyDocumentAsync<T>(Func<T> func, DispatchSource dispatchSource)
    {
        return InvokeAsync(func, dispatchSource);
    }

    public Task<T> InvokeAsync<T>(ICadDocument document, Func<T> func, DispatchSource dispatchSource)
    {
        return InvokeAsync(InternalFunc, dispatchSource);

        T InternalFunc()
        {
            VerifyDocument(document);

            return func();
        }
    }

    private static void VerifyDocument(ICadDocument document)
    {
        if (document is null)
        {
            throw new NullReferenceException("No document provided." );
        }

        // Only documents that implement ISollavexDocument are supported; any other type makes
        // this cast throw.
        var vwDocument = (ISollavexDocument)document;
        vwDocument.VerifyAccess();
    }

    private void AfterPendingUpdate(object? sender, EventArgs args)
    {
        // Each AfterPendingUpdate is the point at which queued work is dispatched; with
        // DispatchMode.Manual nothing else in this class calls Dispatch.
        Dispatch();
    }

    protected override void Dispose(bool disposing)
    {
        // Unsubscribing first stops the application event from calling Dispatch on a disposed
        // instance.
        _applicationEvents.AfterPendingUpdate -= AfterPendingUpdate;

        base.Dispose(disposing);
    }
}
