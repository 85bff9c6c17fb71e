using System.ComponentModel;

namespace Eltador
{
    /// <summary>
    /// One exclusive GUI mode whose availability <see cref="ApplicationState"/> follows.
    /// </summary>
    public interface IApplicationModeState : INotifyPropertyChanged
    {
        GuiMode GuiMode { get; }

        bool IsAvailable { get; }
    }
}
