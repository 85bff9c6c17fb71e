/*
 * Opens the promo code items dialog centered on the given owner window; loading of the code's
 * items starts inside the setup callback passed to CreateAndShowDialog.
 */
using Eltador.EltadorSettings.Localization;
using Eltador.Gui.WindowManagement;
using Eltador.MaterialDeployment.Adapter.Clients;

namespace Eltador.Gui.Settings.Account
{
    public class PromoCodeItemsDialogFactory : WindowFactoryBase<PromoCodeItemsDialog>
    {
        public void ShowDialog(System.Windows.Window owner, string code)
        {
            CreateAndShowDialog(w =>
            {
                w.Owner = owner;
                w.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
                w.LoadItems(code);
            });
        }
    }
}
