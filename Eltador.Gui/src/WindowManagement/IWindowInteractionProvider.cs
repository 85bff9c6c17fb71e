namespace Eltador.Gui.WindowManagement
{
    /// <summary>
    /// An interaction provider that belongs to a window, so dialogs it asks for are owned by that
    /// window.
    /// </summary>
    public interface IWindowInteractionProvider : IInteractionProvider
    {
        IWindowRecord WindowRecord { get; }
    }
}
