/*
 * Command that opens the user area dialog through RequestOpenUserAreaDialogAsync on the injected
 * RhinoLicense and returns that task, ignoring the document and run mode.
 */
namespace Eltador.Rhino.Plugin.Commands;

using System.Threading.Tasks;
using global::Rhino;
using global::Rhino.Commands;

public class EltadorUserAreaCommand : EltadorCommonCommand
{
    private readonly RhinoLicense _userAreaDialog;

    public EltadorUserAreaCommand(RhinoLicense userAreaDialog)
    {
        _userAreaDialog = userAreaDialog;
    }

    protected override Task RunCoreAsync(RhinoDoc doc, RunMode mode)
    {
        return _userAreaDialog.RequestOpenUserAreaDialogAsync();
    }

    public override string EnglishName => "EltadorUserAreaCommand";
}
