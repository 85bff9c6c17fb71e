/*
 * Command that opens the feedback dialog by calling RequestOpenFeedbackDialogAsync on the injected
 * RhinoFeedbackDialog and returning that request's task.
 */
namespace Eltador.Rhino.Plugin.Commands;

using System.Threading.Tasks;
using global::Rhino;
using global::Rhino.Commands;

public class EltadorFeedbackCommand : EltadorCommonCommand
{
    private readonly RhinoFeedbackDialog _feedbackDialog;

    public EltadorFeedbackCommand(RhinoFeedbackDialog feedbackDialog)
    {
        _feedbackDialog = feedbackDialog;
    }

    protected override Task RunCoreAsync(RhinoDoc doc, RunMode mode)
    {
        return _feedbackDialog.RequestOpenFeedbackDialogAsync();
    }

    public override string EnglishName => "EltadorFeedbackCommand";
}
