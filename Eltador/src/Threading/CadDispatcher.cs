/*
 * Queues work for the CAD API and runs it, either as soon as it is staged or only on an explicit
 * Dispatch call in Manual mode. Each call is wrapped in a GuardedAction that holds the OS
 * dispatcher and the API state's availability callback, and it is staged under the task
 * container's lock. After staging, the API state starts observing for blocking. Dispatch drains
 * the container repeatedly, folding reentrant or concurrent requests into another pass, then
 * raises the idle event. The extension methods chain event-queue flushes after an action and defer
 * work to the next idle.
 */
using System;
using System.Threading.Tasks;

using Eltador.Async;

namespace Eltador.Threading;

public abstract class CadDispatcher : Disposable, ICadDispatcher
{
	protected readonly IDispatchTaskContainer TaskContainer;
	protected ILogger Logger;
	protected readonly CadApiState _apiState;
	private readonly IOperatingSystemDispatcher _internalDispatcher;
	private readonly DispatchMode _mode;
	private readonly object _dispatchLock = new();
	private bool _isDispatching = false;
	private bool _dispatchRequested = false;

	protected CadDispatcher(
		IOperatingSystemDispatcher internalDispatcher,
		DispatchMode mode,
		IDispatchTaskContainer taskContainer,
		ILogger logger,
		TimeSpan? blockedApiAccessDetectionTime = null)
	{
		_internalDispatcher = internalDispatcher;
		_mode = mode;
		TaskContainer = taskContainer;
		Logger = logger;
		// When the last long-running scope closes with nothing queued, an empty internal dispatch
		// runs so Dispatch completes and raises BecameIdle; the Internal source keeps it from
		// arming the block detector.
		_apiState = new CadApiState(
			onLongRunningScopeDispose: () =>
			{
				if (taskContainer.IsEmpty)
				{
					// need to trigger the idle event
					InvokeAsync(() => { }, DispatchSource.Internal);
				}
			},
			blockedApiAccessDetectionTime);
	}

	public ICadApiState ApiState => _apiState;

	public enum DispatchMode
	{
		Immediately, // Default mode: dispatch task immediately
		Manual // Task dispatch requires a flush call to start execution
	}

	/// <summary>
	/// Wraps the action as Func&lt;bool&gt; so both overloads share one path; the true result is
	/// hidden behind the non-generic Task.
	/// </summary>
	public Task InvokeAsync(Action action, DispatchSource dispatchSource)
	{
		return this.InvokeAsync(() =>
		{
			action();
			return true;
		}, dispatchSource);
	}

	public Task<T> InvokeAsync<T>(Func<T> func, DispatchSource dispatchSource)
	{
		try
		{
			lock (TaskContainer.Lock)
			{
				var guardedAction = new GuardedAction<T>(func, _apiState.OnApiAccessAvailable, _internalDispatcher);
				Stage(guardedAction);
				return guardedAction.Task;
			}
		}
		finally
		{
			// In finally so observing starts even if staging throws, for example from an immediate
			// Dispatch.
			_apiState.StartObserving(dispatchSource);
		}
	}

	public virtual void Dispatch()
	{
		lock (_dispatchLock)
		{
			// A second caller, whether a recursive call from an action or another thread, only
			// sets the flag; the running loop makes another pass, so tasks never run in two
			// Dispatch loops at once.
			if (_isDispatching)
			{
				_dispatchRequested = true;
				return;
			}
			_isDispatching = true;
		}

		bool again = true;
		try
		{
			while (again)
			{
				foreach (IGuardedAction next in TaskContainer.GetTasks())
				{
					next.Invoke();
				}
				lock (_dispatchLock)
				{
					// If an action staged new work during this pass, the request flag is true and
					// the loop repeats; otherwise _isDispatching is cleared here and the loop
					// ends.
					again = _dispatchRequested;
					_dispatchRequested = false;
					_isDispatching = again;
				}
			}
		}
		finally
		{
			// again is still true only when an exception left the loop before the flags were
			// cleared; resetting _isDispatching here lets later Dispatch calls run.
			if (again)
			{
				lock (_dispatchLock)
				{
					_isDispatching = false;
				}
			}
		}

		// Only the caller that ran the loop reaches this; callers that only set the request flag
		// returned early.
		_apiState.RaiseIdle();
	}

	protected virtual void Stage(IGuardedAction guardedAction)
	{
		TaskContainer.Stage(guardedAction);
		if (_mode == DispatchMode.Immediately)
		{
			Dispatch();
		}
	}

	protected override void Dispose(bool disposing)
	{
		_apiState.Dispose();
	}
}

public static class CadDispatcherExtensions
{
	public static async Task InvokeAndFlushAsync(this ICadDispatcher dispatcher, ISynchronizedEventQueue eventQueue,
		Action action, DispatchSource dispatchSource)
	{
		// The inner task yields the flush task, so the double await waits first for the action and
		// then for the flush.
		await await dispatcher.InvokeAsync(() =>
		{
			action();
			return eventQueue.FlushAsync();
		}, dispatchSource);
	}

	public static async Task<T> InvokeAndFlushAsync<T>(this ICadDispatcher dispatcher, ISynchronizedEventQueue eventQueue,
		Func<T> action, DispatchSource dispatchSource)
	{
		var (result, task) = await dispatcher.InvokeAsync(() => (action(), eventQueue.FlushAsync()), dispatchSource);
		await task;
		return result;
	}

	/// <summary>
	/// The handler unsubscribes before dispatching, so the action runs at most once, on the first
	/// idle after this call; with a null ApiState nothing is registered.
	/// </summary>
	public static void InvokeOnCadApiIdle(this ICadDispatcher dispatcher, Action action, DispatchSource dispatchSource)
	{
		if (dispatcher.ApiState == null)
			return;
		EventHandler handler = null;
		handler = async (sender, args) =>
		{
			dispatcher.ApiState.BecameIdle -= handler;
			await dispatcher.InvokeAsync(action, dispatchSource);
		};
		dispatcher.ApiState.BecameIdle += handler;
	}

}
