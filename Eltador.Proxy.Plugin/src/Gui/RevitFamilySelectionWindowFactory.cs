using System.Threading.Tasks;
using Eltador.Cad.Assets;
using Eltador.Gui.WindowManagement;

namespace Eltador.Proxy.Plugin.Gui
{
    /// <summary>
    /// Asks the user which Revit family an asset is linked to.
    /// </summary>
    public class RevitFamilySelectionWindowFactory : WindowFactoryBase<FamilySelectionWindow>
    {
        /// <summary>
        /// Shows the families modally; null when the window is closed without a choice.
        /// </summary>
        public Task<Family> ShowAsync(FamilyWithLinkedAsset[] availableFamilies)
        {
            var window = CreateAndShowDialog(w => w.Families = availableFamilies);
            return Task.FromResult(window.DialogResult == true ? window.SelectedFamily : null);
        }
    }
}
