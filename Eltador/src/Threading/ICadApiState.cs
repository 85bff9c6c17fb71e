/*
 * Reports the CAD API's busy state, raises events as it changes, and hands out disposable scopes
 * for long-running work.
 */
using System;

namespace Eltador.Threading
{
    public interface ICadApiState
    {
        // public API
        event EventHandler? BecameBusy;
        event EventHandler? BecameAvailable;
        event EventHandler? BecameIdle;

        enum BusyState
        {
            Available,
            Busy
        }

        BusyState State { get; }

        IDisposable EnterLongRunningScope(Action? onDispose = null);
    }
}
