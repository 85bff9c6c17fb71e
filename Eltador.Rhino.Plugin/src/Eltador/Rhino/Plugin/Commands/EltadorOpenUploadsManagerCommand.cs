/*
 * Command that calls RequestOpenUploadManagementDialogAsync on the injected RhinoUploadManagement
 * and returns its task, ignoring the document and run mode.
 */
namespace Eltador.Rhino.Plugin.Commands;

using System.Threading.Tasks;
using global::Rhino;
using global::Rhino.Commands;

public class EltadorOpenUploadsManagerCommand : EltadorCommonCommand
{
    private readonly RhinoUploadManagement _uploadManagement;

    public EltadorOpenUploadsManagerCommand(RhinoUploadManagement uploadManagement)
    {
        _uploadManagement = uploadManagement;
    }

    protected override Task RunCoreAsync(RhinoDoc doc, RunMode mode)
    {
        return _uploadManagement.RequestOpenUploadManagementDialogAsync();
    }

    public override string EnglishName => "EltadorOpenUploadsManagerCommand";
}
