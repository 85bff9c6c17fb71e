/*
 * Tracks whether the CAD API is busy using a deferred block detector. Staging externally sourced
 * work schedules the detector with the detection time, and if it fires, the state becomes Busy and
 * BecameBusy is raised. OnApiAccessAvailable cancels the detector and raises BecameAvailable.
 * Long-running scopes share one counter: the first scope entered stops the detector, and the last
 * one disposed reschedules it and runs its dispose callback. StartObserving does nothing while any
 * scope is open.
 */
using System;
using System.Threading;

namespace Eltador.Threading;

public class CadApiState : Disposable, ICadApiState
{
	/// <summary>
	/// Used when the constructor receives null for the detection time.
	/// </summary>
	public static readonly TimeSpan DefaultBlockedApiAccessDetectionTime = TimeSpan.FromSeconds(2);
	public readonly TimeSpan BlockedApiAccessDetectionTime;

	/// <summary>
	/// Guards scope creation, StartObserving's counter check and scheduling, and detector
	/// cancellation against each other.
	/// </summary>
	private readonly object _lock = new();
	private readonly DeferredAction _blockDetector;
	private readonly Action _onLongRunningScopeDispose;

	public CadApiState(Action onLongRunningScopeDispose, TimeSpan? blockedApiAccessDetectionTime = null)
	{
		_onLongRunningScopeDispose = onLongRunningScopeDispose;
		_blockDetector = new DeferredAction(OnBlockedApiAccessDetected);
		BlockedApiAccessDetectionTime = blockedApiAccessDetectionTime ?? DefaultBlockedApiAccessDetectionTime;
	}

	public event EventHandler BecameBusy;
	public event EventHandler BecameAvailable;
	public event EventHandler BecameIdle;

	// Explicitly raises the BecameIdle event
	public void RaiseIdle() => BecameIdle?.Invoke(this, EventArgs.Empty);

	/// <summary>
	/// Nested scopes share the owner's counter, so only the 0→1 transition stops the detector and
	/// only 1→0 reschedules it and runs the callback; e.g. with two scopes open, disposing one
	/// takes the counter from 2 to 1 and does nothing else.
	/// </summary>
	private class LongRunningScope(CadApiState owner, Action onDispose) : Disposable
	{
		private readonly CadApiState _owner = owner;
		private readonly Action _onDispose = onDispose;

		public void Enter()
		{
			if (Interlocked.Increment(ref _owner._numLongRunningScopes) == 1)
			{
				_owner._blockDetector.Stop();
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (Interlocked.Decrement(ref _owner._numLongRunningScopes) == 0)
			{
				_owner._blockDetector.Schedule(_owner.BlockedApiAccessDetectionTime);
				_onDispose();
			}
		}
	}

	/// <summary>
	/// Creation and Enter happen under the lock, so StartObserving never sees a zero counter while
	/// a scope is being opened.
	/// </summary>
	public IDisposable EnterLongRunningScope(Action onDispose = null)
	{
		lock (_lock)
		{
			var scope = new LongRunningScope(this, onDispose ?? _onLongRunningScopeDispose);
			scope.Enter();
			return scope;
		}
	}

	public ICadApiState.BusyState State { get; private set; }

	/// <summary>
	/// Changed with Interlocked because scope disposal runs outside the lock.
	/// </summary>
	private int _numLongRunningScopes = 0;

	internal void OnBlockedApiAccessDetected()
	{
		State = ICadApiState.BusyState.Busy;
		BecameBusy?.Invoke(this, EventArgs.Empty);
	}

	internal void OnApiAccessAvailable()
	{
		lock (_lock)
		{
			// Cancelling under the lock keeps it from interleaving with a schedule issued by
			// StartObserving.
			_blockDetector.Cancel();
		}
		State = ICadApiState.BusyState.Available;
		BecameAvailable?.Invoke(this, EventArgs.Empty);
	}

	internal void StartObserving(DispatchSource dispatchSource)
	{
		lock (_lock)
		{
			// While a long-running scope is open, the detector stays stopped until the last scope
			// disposes.
			if (_numLongRunningScopes > 0)
				return;

			// Only external sources arm the detector; internal dispatches, such as the idle
			// trigger in CadDispatcher, do not.
			if (dispatchSource == DispatchSource.External)
			{
				_blockDetector.Schedule(BlockedApiAccessDetectionTime);
			}
		}
	}

	protected override void Dispose(bool disposing)
	{
		lock (_lock)
		{
			_blockDetector.Cancel();
		}
	}
}
