using Unity;

namespace Eltador.Gui.WindowManagement
{
    /// <summary>
    /// An interaction provider whose dialogs are owned by one window: the host's main window unless the
    /// registration gives another record.
    /// </summary>
    public class WindowInteractionProvider : InteractionProvider, IWindowInteractionProvider
    {
        public WindowInteractionProvider(IInteractionService interactionService, [Dependency("MainWindow")] IWindowRecord windowRecord)
            : base(interactionService)
        {
            WindowRecord = windowRecord;
        }

        public IWindowRecord WindowRecord { get; }
    }
}
