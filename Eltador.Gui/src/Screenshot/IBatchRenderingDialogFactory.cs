using System.Collections.Generic;
using Eltador.Cad.Views;
using Eltador.Screenshot;

namespace Eltador.Gui.Screenshot
{
    public interface IBatchRenderingDialogFactory
    {
        /// <summary>
        /// Lets the user pick the views and the kind of batch rendering; false when cancelled.
        /// </summary>
        bool ShowDialog(out IEnumerable<ICadView> viewsToRender, out BatchRenderingType batchRenderingType);
    }
}
