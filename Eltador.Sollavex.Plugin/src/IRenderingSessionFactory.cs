/*
 * Creates a rendering session for a live viewport, given a cancellation token.
 */
using System.Threading;
using Eltador.Cad.RenderingSync;

namespace Eltador.Sollavex.Plugin
{
    public interface IRenderingSessionFactory
    {
        ISollavexRenderingSession Create(ILiveViewport liveViewport, CancellationToken cancellationToken);
    }
}
