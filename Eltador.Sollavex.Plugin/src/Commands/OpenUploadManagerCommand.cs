/*
 * Toolbar button that awaits the upload-management object's request to open its dialog. Because
 * ExecuteAsync awaits that request, a failure faults the command task and reaches the logger
 * through Execute.
 */
using Eltador.Localization;
using Eltador.Sollavex.Plugin.Toolbar;
using System.Threading.Tasks;

namespace Eltador.Sollavex.Plugin.Commands
{
    public class OpenUploadManagerCommand : BaseCommand
    {
        private readonly SollavexUploadManagement _uploadManagement;

        public OpenUploadManagerCommand(SollavexUploadManagement uploadManagement)
            : base(SollavexToolIds.OpenUploadsManagerCommandId, "Eltador_UploadsManager", CommandType.Button)
        {
            Title = Localization.Commands.UploadManagement_Title;
            HelpText = Localization.Commands.UploadManagement_HelpText;
            IconName = "upload_management.png";
            _uploadManagement = uploadManagement;
        }

        protected override async Task ExecuteAsync()
        {
            await _uploadManagement.RaiseOpenUploadManagementDialogAsync();
        }
    }
}
