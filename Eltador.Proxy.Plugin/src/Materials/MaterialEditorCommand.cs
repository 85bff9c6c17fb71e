using Eltador.Cad.Materials;
using Eltador.Gui.Commands;

namespace Eltador.Proxy.Plugin.Materials
{
    /// <summary>
    /// Command to open a material editor.
    /// </summary>
    public class MaterialEditorCommand : BaseCommand<OpenMaterialEditorCommand.Executor>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="MaterialEditorCommand"/> class.
        /// </summary>
        public MaterialEditorCommand(ICadMaterials materials)
        {
            // Only registered when the CAD material events are supported; the dialog command
            // covers the other case, so exactly one of the two opens the editor.
            if (materials.AreMaterialEventsSupported)
            {
                materials.OpenMaterialEditorRequested += OnCommandExecutionRequested;
            }
        }
    }
}
