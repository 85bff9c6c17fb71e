/*
 * Menu command that forwards a click to the feedback dialog's open request and returns its task,
 * so failures surface to the caller.
 */
using Eltador.Localization;

namespace Eltador.Archicad.Plugin.UserInterface.Commands;

public class OpenFeedbackCommand : CommandDefinition
{
    private readonly ArchicadFeedbackDialog _feedbackDialog;

    public OpenFeedbackCommand(ArchicadFeedbackDialog feedbackDialog)
    {
        _feedbackDialog = feedbackDialog;
        Title = Localization.Feedback.Feedback_Title;
        HelpText = Localization.Commands.Feedback_HelpText;
        IconName = IconFilename.Feedback.LightModeFilename;
    }

    /// <inheritdoc />
    public override Task ExecuteAsync()
    {
        return _feedbackDialog.RequestOpenFeedbackDialogAsync();
    }
}
