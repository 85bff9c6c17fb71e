/*
 * Moves queued dispatcher work onto Revit's API context. Dispatch raises a Revit external event,
 * and when Revit later calls Execute, the base CadDispatcher's Dispatch runs the queued work
 * there. If an event is already pending and tasks remain queued, the method schedules itself again
 * 50 ms later instead of raising a second event.
 */
using System;
using Autodesk.Revit.UI;
using Eltador.Threading;

namespace Eltador.Revit.Plugin
{
    public class RevitCadDispatcher : CadDispatcher, IExternalEventHandler
    {
        private readonly ExternalEvent _event;

        private DeferredAction _deferredDispatch;

        public RevitCadDispatcher(ILogger logger)
            : base(new RevitInternalDispatcher(), DispatchMode.Default, new DispatchQueue(logger), logger)
        {
            // This object is the event's handler, so raising the event leads Revit to call Execute
            // below.
            _event = ExternalEvent.Create(this);
        }

        void IExternalEventHandler.Execute(UIApplication app)
        {
            base.Dispatch();
        }

        string IExternalEventHandler.GetName()
        {
            return "RevitCadDispatcher";
        }

        public override void Dispatch()
        {
            if (!_event.IsPending)
            {
                var requestResult = _event.Raise();

                if (requestResult != ExternalEventRequest.Accepted)
                {
                    throw new Exception("Event could not be raised: " + requestResult);
                }
            }
            else
            {
                // With an event still pending and tasks left in TaskContainer, the delayed call
                // retries Dispatch, which can raise a new event once the pending one has been
                // consumed.
                if (!TaskContainer.IsEmpty)
                {
                    _deferredDispatch ??= new DeferredAction(Dispatch);
                    _deferredDispatch.Schedule(TimeSpan.FromMilliseconds(50));
                }
            }
        }

        private class RevitInternalDispatcher : IOperatingSystemDispatcher
        {
            public void Invoke(Action action)
            {
                // Runs the action synchronously on the calling thread.
                action();
            }
        }
    }
}
