/*
 * Routes the upload management's open-dialog request to OnCommandExecutionRequested, the
 * BaseCommand handler typed with OpenUploadsManagerCommand's executor.
 */
using Eltador.Cad;
using Eltador.Commands;
using Eltador.Gui.Commands;

namespace Eltador.Proxy.Plugin
{
    public class UploadManagementCommand :
        BaseCommand<OpenUploadsManagerCommand.Executor>
    {
        public UploadManagementCommand(ICadUploadManagement uploadManagement)
        {
            uploadManagement.
                OpenUploadManagementDialogRequested += OnCommandExecutionRequested;
        }
    }
}
