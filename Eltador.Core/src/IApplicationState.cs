using System;
using System.ComponentModel;

namespace Eltador
{
    /// <summary>
    /// The interface mode the application is in, and its end.
    /// </summary>
    public interface IApplicationState : INotifyPropertyChanged
    {
        GuiMode GuiMode { get; }

        bool HasExited { get; }

        event EventHandler<GuiModeChangedEventArgs> GuiModeChanged;

        /// <summary>
        /// Returns to <see cref="GuiMode.Default"/>; false when the current mode cannot be left.
        /// </summary>
        bool ResetGuiMode();

        void Exit();
    }
}
