/*
 * Material editor command whose executor passes true as the modal flag, so the base Execute opens
 * the editor through ShowDialog, as a modal dialog.
 */
using Eltador.Cad.Documents;

namespace Eltador.Gui.Commands
{
    public class OpenMaterialEditorDialogCommand : OpenMaterialEditorBaseCommand<OpenMaterialEditorDialogCommand.Executor>
    {
        public OpenMaterialEditorDialogCommand(ICadDocuments documents) : base(documents) { }

        public class Executor : OpenMaterialEditorBaseCommand<Executor>.Executor
        {
            public Executor(Materials.IMaterialEditorWindowFactory windowFactory) : base(windowFactory, true) { }
        }
    }
}
