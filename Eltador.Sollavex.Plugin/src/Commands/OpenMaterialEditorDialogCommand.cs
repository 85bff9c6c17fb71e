/*
 * Toolbar button that asks the materials service to open the material editor. It returns that task
 * without awaiting it, so a failure surfaces through the task that Execute hands to FireAndForget.
 */
using Eltador.Localization;
using Eltador.Sollavex.Plugin.Toolbar;
using System.Threading.Tasks;

namespace Eltador.Sollavex.Plugin.Commands
{
    public class OpenMaterialEditorDialogCommand : BaseCommand
    {
        private readonly ISollavexMaterials _materials;

        public OpenMaterialEditorDialogCommand(ISollavexMaterials materials)
            : base(SollavexToolIds.OpenMaterialEditorDialogCommandId, "Eltador_MaterialEditorDialog", CommandType.Button)
        {
            _materials = materials;
            Title = Localization.Commands.MaterialEditor_Title;
            HelpText = Localization.Commands.MaterialEditor_HelpText;
            IconName = "material_editor.png";
            // Enabled from construction; nothing here changes it.
            IsEnabled = true;
        }

        protected override Task ExecuteAsync()
        {
            return _materials.RaiseOpenMaterialEditorRequestedAsync();
        }
    }
}
