/*
 * Opens the asset library window through a factory; the command is enabled only while the base
 * availability holds, a CAD document is active and the host is not blocked.
 */
using Eltador.Cad.Documents;
using Eltador.Commands;
using Eltador.Gui.Assets;
using System.Windows.Forms;

namespace Eltador.Gui.Commands
{
    public class OpenAssetLibraryBrowserCommand : CaptureStateDependentCommand<OpenAssetLibraryBrowserCommand.Executor>
    {
        private readonly ICadDocuments _documents;

        protected override void SetAvailability(object sender, System.EventArgs e)
        {
            base.SetAvailability(sender, e);

            // ANDs onto the base result, so any one failing condition disables the command.
            IsEnabled = IsEnabled && null != _documents.ActiveDocument && !IsHostBlocked;
        }

        public class Executor : CommandExecutor
        {
            private readonly IAssetLibraryWindowFactory _windowFactory;

            public Executor(IAssetLibraryWindowFactory windowFactory)
            {
                _windowFactory = windowFactory;
            }

            public override void Execute()
            {
                try
                {
                    Cursor.Current = Cursors.WaitCursor;
                    _windowFactory.Show();
                }
                finally
                {
                    // Runs in finally, so the default cursor comes back even if Show throws.
                    Cursor.Current = Cursors.Default;
                }
            }
        }
    }
}
