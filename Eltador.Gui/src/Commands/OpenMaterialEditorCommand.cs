/*
 * Material editor command whose executor passes false as the modal flag, so the base Execute opens
 * the editor through Show, without blocking.
 */
using Eltador.Cad.Documents;

namespace Eltador.Gui.Commands
{
    public class OpenMaterialEditorCommand : OpenMaterialEditorBaseCommand<OpenMaterialEditorCommand.Executor>
    {
        public OpenMaterialEditorCommand(ICadDocuments documents) : base(documents) { }

        public class Executor : OpenMaterialEditorBaseCommand<Executor>.Executor
        {
            public Executor(Materials.IMaterialEditorWindowFactory windowFactory) : base(windowFactory, false)
            {
            }
        }
    }
}
