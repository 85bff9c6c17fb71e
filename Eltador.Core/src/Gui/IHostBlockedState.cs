/*
 * Exposes a change-notifying blocked flag and a scope entry that returns IDisposable.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Eltador.Gui
{
    public interface IHostBlockedState : INotifyPropertyChanged
    {
        bool IsBlocked { get; }

        /// <summary>
        /// When callerName is omitted, the compiler fills in the calling member's name.
        /// </summary>
        IDisposable EnterBlockedScope([CallerMemberName] string callerName = null);
    }
}
