/*
 * Command that opens the account page through the ArchicadLicense user-area event, returning that
 * request's task without awaiting it, so any failure surfaces when the caller awaits.
 */
using Eltador.Localization;

namespace Eltador.Archicad.Plugin.UserInterface.Commands;

public class OpenUserAreaCommand : CommandDefinition
{
    private readonly ArchicadLicense _license;

    public OpenUserAreaCommand(ArchicadLicense license)
    {
        _license = license;
        Title = Localization.Commands.UserArea_Title;
        HelpText = Localization.Commands.UserArea_HelpText;
        IconName = IconFilename.UserArea.LightModeFilename;
    }

    /// <inheritdoc />
    public override Task ExecuteAsync() => _license.RequestOpenUserAreaAsync();
}
