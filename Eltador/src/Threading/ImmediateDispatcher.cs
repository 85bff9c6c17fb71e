/*
 * Runs each action or function at once on the calling thread and returns an already completed
 * task. The dispatch source is ignored, ApiState is null, and disposing does nothing.
 */
using System;
using System.Threading.Tasks;

namespace Eltador.Threading;

public class ImmediateDispatcher : Disposable, ICadDispatcher
{
    public ICadApiState ApiState => null;
    
    public Task InvokeAsync(Action action, DispatchSource dispatchSource)
    {
        action();
        return Task.FromResult(0);
    }

    public Task<T> InvokeAsync<T>(Func<T> func, DispatchSource dispatchSource)
    {
        return Task.FromResult(func());
    }

    protected override void Dispose(bool disposing)
    {
    }
}
