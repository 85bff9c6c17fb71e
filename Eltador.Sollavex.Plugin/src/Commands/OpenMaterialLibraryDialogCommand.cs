/*
 * Toolbar button that asks the materials service to open the material library. It returns that
 * task without awaiting it, so a failure surfaces through the task that Execute hands to
 * FireAndForget.
 */
using Eltador.Localization;
using Eltador.Sollavex.Plugin.Toolbar;
using System.Threading.Tasks;

namespace Eltador.Sollavex.Plugin.Commands
{
    public class OpenMaterialLibraryDialogCommand : BaseCommand
    {
        private readonly ISollavexMaterials _materials;

        public OpenMaterialLibraryDialogCommand(ISollavexMaterials materials)
            : base(SollavexToolIds.OpenMaterialLibraryDialogCommandId, "Eltador_MaterialLibraryDialog", CommandType.Button)
        {
            _materials = materials;
            Title = Localization.Commands.MaterialLibrary_Title;
            HelpText = Localization.Commands.MaterialLibrary_HelpText;
            IconName = "material_library.png";
            // Enabled from construction; nothing here changes it.
            IsEnabled = true;
        }

        protected override Task ExecuteAsync()
        {
            return _materials.RaiseOpenMaterialLibraryRequestedAsync();
        }
    }
}
