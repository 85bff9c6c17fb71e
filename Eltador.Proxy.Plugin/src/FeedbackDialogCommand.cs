/*
 * Runs the OpenFeedbackCommand executor whenever the CAD side requests the feedback dialog,
 * through the base command's execution handler.
 */
using Eltador.Cad;
using Eltador.Commands;
using static Eltador.Gui.Commands.OpenFeedbackCommand;

namespace Eltador.Proxy.Plugin
{
    public class FeedbackDialogCommand : BaseCommand<Executor>
    {
        public FeedbackDialogCommand(ICadFeedbackDialog feedbackDialog)
        {
            feedbackDialog.OpenFeedbackDialogRequested += OnCommandExecutionRequested;
        }
    }
}
