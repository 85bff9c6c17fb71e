/*
 * Menu command that opens the asset library through ArchicadAssets. It is enabled only while an
 * active document exists, re-checked each time the active document changes.
 */
using Eltador.Archicad.Plugin.Assets;
using Eltador.Archicad.Plugin.Documents;
using Eltador.Cad.Documents;
using Eltador.Localization;

namespace Eltador.Archicad.Plugin.UserInterface.Commands;

public class OpenAssetLibraryBrowserCommand : CommandDefinition
{
    private readonly ArchicadAssets _assets;

    public OpenAssetLibraryBrowserCommand(ArchicadAssets assets, IArchicadDocuments documents)
    {
        _assets = assets;
        Title = Localization.Commands.AssetLibrary_Title;
        HelpText = string.Format(Localization.Commands.AssetLibrary_HelpText, Constants.Archicad.BrandName);
        IconName = IconFilename.AssetLibrary.LightModeFilename;
        documents.ActiveDocumentChanging += (_, _) => UpdateEnabledState(documents);
    }

    /// <summary>
    /// Returns the request's task, so any failure reaches the error handling in
    /// ArchicadUiDefinition.Execute.
    /// </summary>
    public override Task ExecuteAsync() => _assets.RequestOpenAssetLibraryAsync();
}
