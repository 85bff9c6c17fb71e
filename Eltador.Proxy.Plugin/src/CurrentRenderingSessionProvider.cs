/*
 * Holds a settable reference to the host's current rendering session, with no logic of its own.
 */
using Eltador.Cad.RenderingSync;

namespace Eltador.Proxy.Plugin
{

    public class CurrentRenderingSessionProvider
    {
        public ICadRenderingSession CurrentSession { get; set; }
    }

}
