/*
 * Wires the host's about-dialog request event into BaseCommand, so each request runs a new
 * OpenAboutCommand executor.
 */
using Eltador.Cad;
using Eltador.Commands;
using Eltador.Gui.Commands;
using Unity.Resolution;

namespace Eltador.Proxy.Plugin
{
    public class AboutDialogCommand : BaseCommand<OpenAboutCommand.Executor>
    {
        public AboutDialogCommand(ICadAboutDialog aboutDialog)
        {
            aboutDialog.OpenAboutDialogRequested += OnCommandExecutionRequested;
        }

    }

}
