/*
 * Starts background STA threads that each run their own WPF dispatcher loop, and records every
 * thread it starts in a shared list. SpawnUiThread blocks the caller until the new thread has
 * installed its DispatcherSynchronizationContext, then returns the thread; SpawnedThreads exposes
 * a read-only wrapper over that list.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading;
using System.Windows.Threading;

namespace Eltador.Gui.Threading
{
    public static class UiThreadFactory
    {
        private static readonly List<Thread> _spawnedThreads = new List<Thread>();

        public static IReadOnlyCollection<Thread> SpawnedThreads => new ReadOnlyCollection<Thread>(_spawnedThreads);

        public static Thread SpawnUiThread(string threadName)
        {
            ManualResetEvent resetEvent = new ManualResetEvent(false);
            Thread thread = new Thread(() =>
            {
                SynchronizationContext.SetSynchronizationContext(new DispatcherSynchronizationContext());
                resetEvent.Set();
                // Dispatcher.Run blocks for the thread's lifetime, processing queued work until
                // the dispatcher is shut down.
                Dispatcher.Run();
            }) {
                Name = threadName,
                IsBackground = true
            };

            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            _spawnedThreads.Add(thread);
            // Waiting here means the caller never receives a thread whose synchronization context
            // is not yet set.
            resetEvent.WaitOne();
            return thread;
        }
    }
}
