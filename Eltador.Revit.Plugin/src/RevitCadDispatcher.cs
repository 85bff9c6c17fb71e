/*
 * Moves dispatcher work onto Revit's API context through an ExternalEvent. Dispatch raises the
 * event, and when Revit later calls Execute, control passes to the base class's Dispatch. If the
 * event is already pending while tasks are still queued, Dispatch schedules itself again after 50
 * ms. The inner dispatcher runs actions inline because Execute already runs in Revit's context.
 */
using System;
using Autodesk.Revit.UI;
using Eltador.Threading;

namespace Eltador.Revit.Plugin
{
    public class RevitCadDispatcher : CadDispatcher, IExternalEventHandler
    {
        private readonly ExternalEvent _event;
        private DeferredAction? _deferredDispatch;
        
        public RevitCadDispatcher(ILogger logger)
            : base(new RevitInternalDispatcher(), DispatchMode.Immediately, new DispatchQueue(), logger) =>
            _event = ExternalEvent.Create(this);

        void IExternalEventHandler.Execute(UIApplication app)
        {
            // This calls base.Dispatch rather than this.Dispatch. Calling the override here would
            // only raise the event again instead of running the queued work.
            base.Dispatch();
        }

        string IExternalEventHandler.GetName() =>
            nameof(RevitCadDispatcher);

        public override void Dispatch()
        {
            // At most one raise is outstanding at a time. A pending event already covers the
            // queued work unless more tasks arrived meanwhile.
            if (!_event.IsPending)
            {
                ExternalEventRequest result = _event.Raise();
                // A request result other than Accepted, such as Denied or TimedOut, is turned into
                // an exception that carries the result name.
                if (result != ExternalEventRequest.Accepted)
                    throw new Exception("Event could not be raised: " + result);
            }
            else if (!TaskContainer.IsEmpty)
            {
                // The deferred action is created once and then reused. Each retry calls Dispatch
                // again, so it re-checks IsPending and either raises the event or reschedules for
                // another 50 ms.
                _deferredDispatch ??= new DeferredAction(Dispatch);
                _deferredDispatch.Schedule(TimeSpan.FromMilliseconds(50));
            }
        }
        
        private class RevitInternalDispatcher : IOperatingSystemDispatcher
        {
            /// <summary>
            /// Runs the action synchronously on the calling thread, with no marshalling.
            /// </summary>
            public void Invoke(Action action) =>
                action.Invoke();
        }
    }
}
