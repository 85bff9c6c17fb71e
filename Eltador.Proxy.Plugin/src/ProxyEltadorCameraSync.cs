/*
 * Concrete camera sync that adds nothing beyond forwarding its sync state to the base.
 */
using Eltador.Renderer;
using System.Timers;

namespace Eltador.Proxy.Plugin
{
    public class ProxyEltadorCameraSync : EltadorCameraSyncBase
    {
        public ProxyEltadorCameraSync(ICameraSyncState cameraSyncState) : base(cameraSyncState)
        {
        }
    }
}
