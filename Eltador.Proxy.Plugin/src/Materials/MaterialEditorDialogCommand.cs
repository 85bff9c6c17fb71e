using Eltador.Cad.Materials;
using Eltador.Gui.Commands;

namespace Eltador.Proxy.Plugin.Materials
{
    /// <summary>
    /// Command to open a material editor.
    /// </summary>
    public class MaterialEditorDialogCommand : BaseCommand<OpenMaterialEditorDialogCommand.Executor>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="MaterialEditorDialogCommand"/> class.
        /// </summary>
        public MaterialEditorDialogCommand(ICadMaterials materials)
        {
            // The reverse of the editor command's check, so the dialog opens the editor only when
            // the CAD material events are not supported.
            if (!materials.AreMaterialEventsSupported)
            {
                materials.OpenMaterialEditorRequested += OnCommandExecutionRequested;
            }
        }
    }
}
