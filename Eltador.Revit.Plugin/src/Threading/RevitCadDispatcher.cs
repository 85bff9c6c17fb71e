using System;
using Autodesk.Revit.UI;
using Eltador.Revit.Plugin.Core;
using Eltador.Threading;

namespace Eltador.Revit.Plugin.Threading;
/// <summary>
/// Runs queued work on the host's thread by raising an external event, whose handler drains the
/// queue.
/// </summary>
public class RevitCadDispatcher : CadDispatcher, IExternalEventHandler
{
	private readonly Autodesk.Revit.UI.ExternalEvent _event;

	private DeferredAction _deferredDispatch;

	public RevitCadDispatcher(ILogger logger)
		: base(new RevitInternalDispatcher(), DispatchMode.Asynchronous, new DispatchQueue(logger), logger)
	{
		_event = Autodesk.Revit.UI.ExternalEvent.Create(this);
	}

	void IExternalEventHandler.Execute(UIApplication app)
	{
		base.Dispatch();
	}

	string IExternalEventHandler.GetName()
	{
		return "RevitCadDispatcher";
	}

	/// <summary>
	/// While an event is still pending and work remains, the dispatch is retried after 50 ms, so
	/// tasks queued after the pending event are not left waiting.
	/// </summary>
	public override void Dispatch()
	{
		if(!_event.IsPending)
		{
			var request = _event.Raise();
			if(request != ExternalEventRequest.Accepted)
			{
				// A raise the host refuses surfaces as an exception rather than silently losing
				// queued work.
				throw new Exception("Event could not be raised: " + request.ToString());
			}
		}
		else if(!TaskContainer.IsEmpty)
		{
			if(_deferredDispatch == null)
			{
				_deferredDispatch = new DeferredAction(Dispatch);
			}
			_deferredDispatch.Schedule(TimeSpan.FromMilliseconds(50.0));
		}
	}

	/// <summary>
	/// Runs the action inline, since Execute is already called on the host's thread.
	/// </summary>
	private class RevitInternalDispatcher : IOperatingSystemDispatcher
	{
		public void Invoke(Action action)
		{
			action();
		}
	}
}
