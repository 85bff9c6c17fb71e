using Eltador.Cad.Materials;
using Eltador.Gui.Commands;

namespace Eltador.Proxy.Plugin.Materials
{
    /// <summary>
    /// Command to open the material library.
    /// </summary>
    public class MaterialLibraryDialogCommand : BaseCommand<OpenMaterialLibraryCommand.Executor>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="MaterialLibraryDialogCommand"/> class.
        /// </summary>
        public MaterialLibraryDialogCommand(ICadMaterials materials)
        {
            // The reverse of the library command's check, so the library opens through this
            // command only when the CAD material events are not supported.
            if (!materials.AreMaterialEventsSupported)
            {
                materials.OpenMaterialLibraryRequested += OnCommandExecutionRequested;
            }
        }
    }
}
