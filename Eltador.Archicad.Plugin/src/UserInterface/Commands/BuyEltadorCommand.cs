/*
 * Menu and toolbar command that sets its localized title, help text and shop icon, and on
 * execution awaits the store-open request raised through the ArchicadLicense.
 */
using Eltador.Localization;

namespace Eltador.Archicad.Plugin.UserInterface.Commands;

/// <summary>
/// Opens the store through ArchicadLicense subscribers.
/// </summary>
public class BuyEltadorCommand : CommandDefinition
{
    /// <summary>
    /// Store-opening subscribers must listen on this same ArchicadLicense instance.
    /// </summary>
    private readonly ArchicadLicense _license;

    public BuyEltadorCommand(ArchicadLicense license)
    {
        _license = license;
        Title = Localization.Commands.BuyEltador_Title;
        HelpText = Localization.Commands.BuyEltador_HelpText;
        IconName = IconFilename.Shop.LightModeFilename;
    }

    /// <inheritdoc />
    public override async Task ExecuteAsync()
    {
        await _license.RequestOpenEltadorStoreAsync();
    }
}
