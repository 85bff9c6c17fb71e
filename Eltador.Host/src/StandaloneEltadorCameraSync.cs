using Eltador.Renderer;

namespace Eltador.Host
{
    /// <summary>
    /// Adds nothing to the base camera sync; it only fixes the type used by this host.
    /// </summary>
    public class StandaloneEltadorCameraSync : EltadorCameraSyncBase
    {
        public StandaloneEltadorCameraSync(ICameraSyncState cameraSyncState) : base(cameraSyncState)
        {
        }
    }
}
