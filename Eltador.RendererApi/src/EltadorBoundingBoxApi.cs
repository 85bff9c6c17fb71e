/*
 * Forwards bounding-box callback registration, with its event mask and user data, to the native
 * API for the wrapped instance. The result goes back to the caller without being passed to
 * HandleResult.
 */
namespace Eltador.RendererApi
{
    internal class EltadorBoundingBoxApi : IEltadorBoundingBoxApi
    {
        private readonly IEltadorApiHandle _eltadorHandle;

        public EltadorBoundingBoxApi(IEltadorApiHandle eltadorHandle)
        {
            _eltadorHandle = eltadorHandle;
        }

        public EltadorResult RegisterBoundingBoxCallback(BoundingBoxFlags eventMask,
            EltadorAPI.BoundingBoxCallbackProc boundingBoxCallback, nint userData)
        {
            return _eltadorHandle.Api.Eltador_RegisterBoundingBoxCallback(
                _eltadorHandle.Instance, eventMask, boundingBoxCallback, userData);
        }
    }
}
