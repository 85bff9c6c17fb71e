/*
 * Shows the legacy-import window as a dialog owned by the given window record, aligned to its
 * owner with offsets of 20 and 20.
 */
using Eltador.Gui.WindowManagement;

namespace Eltador.Gui.Settings.General
{
    public class LegacyImportWindowFactory : WindowFactoryBase<LegacyImportWindow>
    {
        public void ShowDialog(IWindowRecord ownerWindowRecord)
        {
            CreateAndShowDialog(window =>
            {
                window.SetOwnerByWindowRecord(ownerWindowRecord);
                window.AlignToOwner(20, 20);
            });
        }
    }
}
