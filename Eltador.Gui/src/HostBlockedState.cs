using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading;

namespace Eltador.Gui
{
    /// <summary>
    /// The host counts as blocked while at least one scope from <see cref="EnterBlockedScope"/> is open (a blocking
    /// progress window, for example); commands read <see cref="IsBlocked"/> and stay disabled meanwhile.
    /// </summary>
    public class HostBlockedState : IHostBlockedState
    {
        private int _openScopes;

        public event PropertyChangedEventHandler PropertyChanged;

        public bool IsBlocked => Volatile.Read(ref _openScopes) > 0;

        public IDisposable EnterBlockedScope([CallerMemberName] string callerName = null)
        {
            if (Interlocked.Increment(ref _openScopes) == 1)
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsBlocked)));
            }

            return new Scope(this);
        }

        private void Leave()
        {
            if (Interlocked.Decrement(ref _openScopes) == 0)
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsBlocked)));
            }
        }

        private sealed class Scope(HostBlockedState owner) : IDisposable
        {
            private HostBlockedState _owner = owner;

            public void Dispose() => Interlocked.Exchange(ref _owner, null)?.Leave();
        }
    }
}
