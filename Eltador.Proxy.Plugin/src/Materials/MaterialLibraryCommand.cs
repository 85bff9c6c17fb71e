using Eltador.Cad.Materials;
using Eltador.Gui.Commands;

namespace Eltador.Proxy.Plugin.Materials
{
    /// <summary>
    /// Command to open the material library.
    /// </summary>
    public class MaterialLibraryCommand : BaseCommand<OpenMaterialLibraryCommand.Executor>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="MaterialLibraryCommand"/> class.
        /// </summary>
        public MaterialLibraryCommand(ICadMaterials materials)
        {
            // Only registered when the CAD material events are supported; the dialog command
            // handles the other case, so the library is opened by one command only.
            if (materials.AreMaterialEventsSupported)
            {
                materials.OpenMaterialLibraryRequested += OnCommandExecutionRequested;
            }
        }
    }
}
