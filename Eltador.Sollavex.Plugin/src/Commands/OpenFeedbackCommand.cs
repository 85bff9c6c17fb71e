/*
 * Toolbar button that awaits the feedback-dialog object's request to open the dialog. Its text is
 * fixed at construction, and IsEnabled keeps its default.
 */
using Eltador.Localization;
using Eltador.Sollavex.Plugin.Toolbar;
using System.Threading.Tasks;

namespace Eltador.Sollavex.Plugin.Commands
{
    public class OpenFeedbackCommand : BaseCommand
    {
        private readonly SollavexFeedbackDialog _feedbackDialog;

        public OpenFeedbackCommand(SollavexFeedbackDialog feedbackDialog)
            : base(SollavexToolIds.OpenFeedbackCommandId, "Eltador_Feedback", CommandType.Button)
        {
            // The title comes from the Feedback resources, while the help text comes from
            // Commands.
            Title = Localization.Feedback.Feedback_Title;
            HelpText = Localization.Commands.Feedback_HelpText;
            IconName = "feedback.png";
            _feedbackDialog = feedbackDialog;
        }

        protected override async Task ExecuteAsync()
        {
            await _feedbackDialog.RaiseOpenFeedbackDialogAsync();
        }
    }
}
