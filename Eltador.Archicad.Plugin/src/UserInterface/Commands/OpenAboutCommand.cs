/*
 * Menu command that forwards a click to the about dialog's open request and returns that request's
 * task.
 */
using Eltador.Localization;

namespace Eltador.Archicad.Plugin.UserInterface.Commands;

public class OpenAboutCommand: CommandDefinition
{
    private readonly ArchicadAboutDialog _aboutDialog;

    public OpenAboutCommand(ArchicadAboutDialog aboutDialog)
    {
        _aboutDialog = aboutDialog;
        Title = Localization.Commands.About_Title;
        HelpText = Localization.Commands.About_HelpText;
        IconName = IconFilename.About.LightModeFilename;
    }

    /// <inheritdoc />
    public override Task ExecuteAsync()
    {
        return _aboutDialog.RequestOpenAboutDialogAsync();
    }
}
