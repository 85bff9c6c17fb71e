/*
 * Menu command that forwards a click to the upload management dialog request and returns its task,
 * so failures surface to the caller.
 */
using Eltador.Localization;

namespace Eltador.Archicad.Plugin.UserInterface.Commands;

public class OpenUploadsManagerCommand : CommandDefinition
{
    private readonly ArchicadUploadManagement _uploadManagement;

    public OpenUploadsManagerCommand(ArchicadUploadManagement uploadManagement)
    {
        _uploadManagement = uploadManagement;
        Title = Localization.Commands.UploadManagement_Title;
        HelpText = Localization.Commands.UploadManagement_HelpText;
        IconName = IconFilename.UploadManagement.LightModeFilename;
    }

    /// <inheritdoc />
    public override Task ExecuteAsync()
    {
        return _uploadManagement.RequestOpenUploadManagementDialogAsync();
    }
}
