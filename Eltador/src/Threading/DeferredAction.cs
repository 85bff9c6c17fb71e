/*
 * Runs an action once on a thread-pool timer after a delay. The timer starts disarmed. Schedule
 * arms it for a single shot, Stop disarms it, and Cancel disarms it and sets a flag. If the
 * callback has already started, that flag makes it return without running the action. The action
 * itself runs outside the lock.
 */
using System;
using System.Threading;

namespace Eltador.Threading;

public class DeferredAction
{
    private readonly Timer _timer;
    private readonly object _lock = new ();
    private bool _timerIsRunning;
    private bool _actionIsCanceled;
    
    public DeferredAction(Action action)
    {
        _timer = new Timer(_ =>
        {
            lock (_lock)
            {
                Stop();

                if (_actionIsCanceled)
                {
                    _actionIsCanceled = false;
                    return;
                }
            }

            action();
        }, this, Timeout.InfiniteTimeSpan, Timeout.InfiniteTimeSpan);
    }

    public void Schedule(TimeSpan delay)
    {
        lock (_lock)
        {
            _actionIsCanceled = false; // When a new action is scheduled, reset if we are canceled
            
            // A pending run keeps its first due time. For example, Schedule(1s) followed half a
            // second later by Schedule(5s) still fires at 1s.
            if (_timerIsRunning)
            {
                return;
            }
            
            _timerIsRunning = true;
            _timer.Change(delay, Timeout.InfiniteTimeSpan);
        }
    }

    public void Stop()
    {
        lock (_lock)
        {
            if (_timerIsRunning)
            {
                _timer.Change(Timeout.InfiniteTimeSpan, Timeout.InfiniteTimeSpan);
                _timerIsRunning = false;
            }
        }
    }

    public void Cancel()
    {
        lock (_lock)
        {
            if (_timerIsRunning)
            {
                _actionIsCanceled = true;
                Stop();
            }
        }
    }
}
