/*
 * Forwards the views component's request to open the view panel to the BaseCommand handler typed
 * with OpenViewManagerCommand's executor.
 */
using Eltador.Cad.Views;
using Eltador.Commands;
using Eltador.Gui.Commands;

namespace Eltador.Proxy.Plugin
{
    public class ViewPanelCommand : BaseCommand<OpenViewManagerCommand.Executor>
    {
        public ViewPanelCommand(ICadViews views)
        {
            views.OpenViewPanelRequested += OnCommandExecutionRequested;
        }
    }
}
