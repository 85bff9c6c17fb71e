/*
 * Queue that accepts async delegates to run later, plus a call that ends adding.
 */
using Eltador.Async;

using System;
using System.Threading.Tasks;

namespace Eltador
{
    public interface ISynchronizedEventQueue
    {
        void Publish(Func<Task> eventInvocation);

        void CompleteAdding();
    }
}
