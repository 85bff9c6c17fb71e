using Eltador.Gui.WindowManagement;

namespace Eltador.Gui.Materials
{
    /// <summary>
    /// Opens the material editor, modeless (one at a time) or as a dialog.
    /// </summary>
    public class MaterialEditorWindowFactory : WindowFactoryBase<MaterialEditorWindow>, IMaterialEditorWindowFactory
    {
        public void Show()
        {
            CreateAndShow(w => w.AlignToOwner());
        }

        public void ShowDialog()
        {
            CreateAndShowDialog(w => w.AlignToOwner());
        }
    }
}
