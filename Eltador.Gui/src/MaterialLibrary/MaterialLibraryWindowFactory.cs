using System.Windows;
using Eltador.Gui.WindowManagement;
using Eltador.Materials.Listing;

namespace Eltador.Gui.MaterialLibrary
{
    /// <summary>
    /// Opens the material library. Given a target material, the library replaces that material
    /// (previewing each pick in the renderer) instead of importing new ones.
    /// </summary>
    public class MaterialLibraryWindowFactory : WindowFactoryBase<MaterialLibraryWindow>
    {
        public virtual void ShowDialog(Window owner, MaterialEntryId targetMaterialId, string targetMaterialName)
        {
            CreateAndShowDialog(w =>
            {
                if (owner != null)
                {
                    w.Owner = owner;
                }

                w.ViewModel.TargetMaterialId = targetMaterialId;
                w.ViewModel.TargetMaterialName = targetMaterialName;
            });
        }
    }
}
