/*
 * A thread-safe first-in, first-out queue of guarded actions. Stage enqueues under Lock. GetTasks
 * dequeues lazily, one item per step, and releases the lock before yielding, so actions staged
 * during enumeration are also returned. Enumeration ends as soon as the queue is found empty.
 */
using System.Collections.Generic;

namespace Eltador.Threading;

public class DispatchQueue : IDispatchTaskContainer
{
    private readonly Queue<IGuardedAction> _actions = new ();
    
    public object Lock { get; } = new ();
    public bool IsEmpty => _actions.Count == 0;

    public void Stage(IGuardedAction guardedAction)
    {
        lock (Lock)
        {
            _actions.Enqueue(guardedAction);
        }
    }

    public IEnumerable<IGuardedAction> GetTasks()
    {
        while (true)
        {
            IGuardedAction guardedAction;

            lock (Lock)
            {
                if (!_actions.TryDequeue(out guardedAction!))
                {
                    break;
                }
            }

            yield return guardedAction;
        }
    }
}
