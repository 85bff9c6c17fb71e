/*
 * Shows the texture-overwrite confirmation modally for a given file path, placed over an owner
 * window, and reports whether the user agreed.
 */
using System.Windows;
using Eltador.Gui.WindowManagement;

namespace Eltador.Gui.Materials
{
    public class MaterialTextureOverwriteConfirmationDialogFactory : WindowFactoryBase<MaterialTextureOverwriteConfirmationDialog>
    {
        public bool ShowDialog(string filepath, Window owner)
        {
            var window = Create(w =>
            {
                w.DataContext = filepath;
                w.Owner = owner;
                w.AlignToOwner(20, 20);
            }, null);

            window.ShowDialog();

            // A null result counts as declined.
            return window.DialogResult ?? false;
        }
    }
}
