using System.Windows;
using Eltador.Gui.MaterialLibrary;
using Eltador.Materials.Listing;

namespace Eltador.Proxy.Plugin.Gui
{
    /// <summary>
    /// Revit gets no UI thread of its own (see Bootstrapper.RegisterTypes): its windows run on the
    /// host's thread, where a modal loop would hold the host, so the library opens modelessly.
    /// </summary>
    public class RevitMaterialLibraryWindowFactory : MaterialLibraryWindowFactory
    {
        public override void ShowDialog(Window owner, MaterialEntryId targetMaterialId, string targetMaterialName)
        {
            CreateAndShow(w =>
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
