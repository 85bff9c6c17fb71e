using System;

using Autodesk.Revit.UI;

using Eltador.Threading;

namespace Eltador.Revit.Plugin.Threading
{
    /// <summary>
    /// Work queued here runs only when Revit calls Execute on its main thread, so Dispatch raises
    /// the external event rather than running operations directly.
    /// </summary>
    public class RevitCadDispatcher : CadDispatcher, IExternalEventHandler
    {
        private readonly ExternalEvent _event;
        private DeferredAction _deferredDispatch;

        //  Note that we're using a custom DispatchQueue here, which uses a queue, but unlike OperatingSystemDispatcher it does not use Revit's ExecuteCommitted,
        //  since we run the event queue internally, per synchronization request, instead of waiting for Revit to call us (which never happens otherwise).
        public RevitCadDispatcher(ILogger logger) : base(new RevitInternalDispatcher(), DispatchMode.DispatchInvoke, new DispatchQueue(logger), logger)
        {
            // The event must be created from this handler so Revit routes Execute back to this
            // instance.
            _event = ExternalEvent.Create(this);
        }

        void IExternalEventHandler.Execute(UIApplication app)
        {
            // Calls the base Dispatch, not the override, so running the queue does not raise the
            // event again.
            base.Dispatch();
        }

        string IExternalEventHandler.GetName()
        {
            return typeof(RevitCadDispatcher).Name;
        }

        public override void Dispatch()
        {
            // A pending event will already run the queue, so it is raised only when not pending;
            // any result other than Accepted throws.
            if (!_event.IsPending)
            {
                var eventRequest = _event.Raise();
                if (eventRequest != ExternalEventRequest.Accepted)
                {
                    throw new Exception("Event could not be raised: " + eventRequest);
                }
            }
            else if (!TaskContainer.IsEmpty)
            {
                //  If our event is still pending, wait some time. This prevents us from repeatedly calling Dispatch() in a loop when there are no operations because of
                //  an obscure reason which we haven't figured out yet. The side effect is that program performance can suffer for a short time with it, but this issue
                //  would have to recur rapidly and occur so often that it slows Revit down, to the point where you would be able to tell.
                
                _deferredDispatch ??= new DeferredAction(Dispatch);
                // Retries every 50 ms while the event stays pending and work remains, with one
                // DeferredAction reused across retries.
                _deferredDispatch.Schedule(TimeSpan.FromMilliseconds(50));
            }
        }

        //  The OS dispatch invokation is mostly irrelevant.
        private class RevitInternalDispatcher : IOperatingSystemDispatcher
        {
            public void Invoke(Action action)
            {
                // Runs the action inline, because the caller is already on Revit's main thread
                // inside Execute.
                action.Invoke();
            }
        }
    }
}
