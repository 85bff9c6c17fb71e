using System;
using System.Threading;
using System.Threading.Tasks;
using Eltador.Async;

namespace Eltador.Threading;

/// <summary>
/// Wraps a function so that it runs on the main thread through the operating system dispatcher,
/// with its outcome exposed as Task.
/// </summary>
public sealed class GuardedAction<T> : IGuardedAction
{
    private readonly TaskCompletionSource<T> _taskCompletionSource = new ();
    private readonly Action _action;

    public Task<T> Task => _taskCompletionSource.Task;
    
    public GuardedAction(Func<T> func, Action onRun, IOperatingSystemDispatcher internalDispatcher)
    {
        // Captured when the action is created, so func sees the creator's async-local state even
        // though it runs later on another thread.
        var context = ExecutionContext.Capture();
        
        // Create an action that calls func and updates the TaskCompletionSource
        _action = () =>
        {
            try
            {
                // Invoke the onRun action before executing func
                // This wraps func to ensure onRun is called first and then func is executed in the captured context
                // Before invoking the operation on main
                internalDispatcher.Invoke(() =>
                {
                    try
                    {
                        onRun();
                        // And then run the code on the captured Execution context
                        var result = context!.Run(func);
                        _taskCompletionSource.SetResult(result); // Set result on success
                    }
                    catch (Exception e)
                    {
                        _taskCompletionSource.SetException(e); // Capture exceptions in the task
                    }
                });
            }
            catch (Exception e)
            {
                // Catches failures while posting to the dispatcher; TrySet is used so an outcome
                // that has already been set is not overwritten.
                _taskCompletionSource.TrySetException(e);
            }
        };
    }

    public void Invoke()
    {
        // Dispatches the wrapped action, which runs with the captured Execution Context
        _action();
    }
}
