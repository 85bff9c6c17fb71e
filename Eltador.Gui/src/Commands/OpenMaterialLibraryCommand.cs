/*
 * Opens the material library as a dialog; the command subscribes to active-document changes, so
 * its enabled state is recomputed whenever the active CAD document changes.
 */
using Eltador.Cad.Documents;
using Eltador.Commands;
using Eltador.Gui.MaterialLibrary;

namespace Eltador.Gui.Commands
{
    public class OpenMaterialLibraryCommand : CaptureStateDependentCommand<OpenMaterialLibraryCommand.Executor>
    {
        private readonly ICadDocuments _documents;

        public OpenMaterialLibraryCommand(ICadDocuments documents)
        {
            _documents = documents;
            // Subscribed in the constructor so availability tracks document switches; the handler
            // reads _documents, which must already be set on the previous line.
            _documents.ActiveDocumentChanged += SetAvailability;
        }

        protected override void SetAvailability(object sender, System.EventArgs e)
        {
            base.SetAvailability(sender, e);
            
            // Disabled when no document is active or the host is blocked.
            IsEnabled = IsEnabled && null != _documents.ActiveDocument && !IsHostBlocked;
        }

        public class Executor : CommandExecutor
        {
            private readonly MaterialLibraryWindowFactory _windowFactory;

            public Executor(MaterialLibraryWindowFactory browserFactory)
            {
                _windowFactory = browserFactory;
            }

            public override void Execute()
            {
                _windowFactory.ShowDialog(null, null, null);
            }
        }
    }
}
