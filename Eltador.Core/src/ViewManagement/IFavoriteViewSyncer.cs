using Eltador.Cad.Documents;
using Eltador.Cad.Views;
using Eltador.EltadorSettings;
using Eltador.RendererApi;
using Eltador.EltadorViews;

namespace Eltador.ViewManagement
{
    /// <summary>
    /// This is for syncing favorite view settings and camera data to the loaded project. 
    /// Any favorited native views that have data stored in the Eltador_ViewData will be synced
    /// </summary>
    public interface IFavoriteViewSyncer
    {
        /// <summary>
        /// Pushes the stored data of favorited views to the renderer.
        /// </summary>
        void SendToEltador();
    }
}
