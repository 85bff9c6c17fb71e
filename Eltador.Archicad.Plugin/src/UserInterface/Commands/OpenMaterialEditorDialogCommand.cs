/*
 * Menu command that opens the material editor through ArchicadMaterials and returns the request's
 * task. It is enabled only while an active document exists, re-checked on each active document
 * change.
 */
using Eltador.Archicad.Plugin.Documents;
using Eltador.Archicad.Plugin.Materials;
using Eltador.Cad.Documents;
using Eltador.Localization;

namespace Eltador.Archicad.Plugin.UserInterface.Commands;

public class OpenMaterialEditorDialogCommand : CommandDefinition
{
    private readonly ArchicadMaterials _materials;

    public OpenMaterialEditorDialogCommand(ArchicadMaterials materials, IArchicadDocuments documents)
    {
        _materials = materials;
        Title = Localization.Commands.MaterialEditor_Title;
        HelpText = Localization.Commands.MaterialEditor_HelpText;
        IconName = IconFilename.MaterialEditor.LightModeFilename;
        documents.ActiveDocumentChanging += (_, _) => UpdateEnabledState(documents);
    }

    /// <inheritdoc />
    public override Task ExecuteAsync()
    {
        return _materials.RequestOpenMaterialEditorAsync();
    }
}
