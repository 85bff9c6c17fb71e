/*
 * Shared base for commands that open the material editor; each derived command picks the executor
 * type T, and the nested Executor shows the window either modally or modelessly, according to a
 * flag fixed at construction.
 */
using Eltador.Cad.Documents;
using Eltador.Commands;
using Eltador.Gui.Materials;

namespace Eltador.Gui.Commands
{
    public partial class OpenMaterialEditorBaseCommand<T> : CaptureStateDependentCommand<T> where T : ICommandExecutor
    {
        private readonly ICadDocuments _documents;

        protected override void SetAvailability(object sender, System.EventArgs e)
        {
            base.SetAvailability(sender, e);

            // Same rule as the base check, plus an active document and an unblocked host.
            IsEnabled = IsEnabled && null != _documents.ActiveDocument && !IsHostBlocked;
        }

        public class Executor : CommandExecutor
        {
            private readonly IMaterialEditorWindowFactory _windowFactory;
            private readonly bool _isModal;

            public Executor(IMaterialEditorWindowFactory windowFactory, bool isModal)
            {
                _windowFactory = windowFactory;
                _isModal = isModal;
            }

            public override void Execute()
            {
                // true calls ShowDialog, false calls Show.
                if (_isModal)
                {
                    _windowFactory.ShowDialog();
                }
                else
                {
                    _windowFactory.Show();
                }
            }
        }
    }
}
