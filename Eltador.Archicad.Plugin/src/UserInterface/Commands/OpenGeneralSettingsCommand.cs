/*
 * Menu command that forwards a click to the general settings dialog request and returns its task,
 * so failures surface to the caller.
 */
using Eltador.Localization;

namespace Eltador.Archicad.Plugin.UserInterface.Commands;

public class OpenGeneralSettingsCommand : CommandDefinition
{
    private readonly ArchicadSettings _settings;

    public OpenGeneralSettingsCommand(ArchicadSettings settings)
    {
        _settings = settings;
        Title = Localization.Commands.GeneralSettings_Title;
        HelpText = Localization.Commands.GeneralSettings_HelpText;
        IconName = IconFilename.Settings.LightModeFilename;
    }

    /// <inheritdoc />
    public override Task ExecuteAsync()
    {
        return _settings.RequestOpenGeneralSettingsDialogAsync();
    }
}
