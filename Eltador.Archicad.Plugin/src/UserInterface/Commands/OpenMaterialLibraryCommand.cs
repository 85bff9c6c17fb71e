/*
 * Menu command that opens the material library through ArchicadMaterials. It is enabled only while
 * an active document exists, re-checked on each active document change.
 */
using Eltador.Archicad.Plugin.Documents;
using Eltador.Archicad.Plugin.Materials;
using Eltador.Cad.Documents;
using Eltador.Localization;

namespace Eltador.Archicad.Plugin.UserInterface.Commands;

public class OpenMaterialLibraryCommand : CommandDefinition
{
    private readonly ArchicadMaterials _materials;

    public OpenMaterialLibraryCommand(ArchicadMaterials materials, IArchicadDocuments documents)
    {
        _materials = materials;
        Title = Localization.Commands.MaterialLibrary_Title;
        HelpText = string.Format(Localization.Commands.MaterialLibrary_HelpText, Constants.Archicad.BrandName);
        IconName = IconFilename.MaterialLibrary.LightModeFilename;
        documents.ActiveDocumentChanging += (_, _) => UpdateEnabledState(documents);
    }

    /// <inheritdoc />
    public override Task ExecuteAsync()
    {
        // Unlike the other open commands, this one starts the request on the thread pool with
        // Task.Run. The returned task still completes with the request's outcome.
        return Task.Run(_materials.RequestOpenMaterialLibraryAsync);
    }
}
