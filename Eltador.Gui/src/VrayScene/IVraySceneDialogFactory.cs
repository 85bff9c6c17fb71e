using System.Collections.Generic;
using Eltador.Cad.Views;

namespace Eltador.Gui.VrayScene
{
    public interface IVraySceneDialogFactory
    {
        /// <summary>
        /// Lets the user pick the views to export; false when the dialog was cancelled.
        /// </summary>
        bool ShowDialog(out IEnumerable<ICadView> viewsToExport);
    }
}
