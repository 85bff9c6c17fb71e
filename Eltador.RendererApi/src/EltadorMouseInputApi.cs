/*
 * Subscribes a managed handler to native mouse-wheel delta events for one API handle.
 */
using System;
using System.Runtime.InteropServices;

namespace Eltador.RendererApi
{
    internal class EltadorMouseInputApi : IEltadorMouseInputApi
    {
        private readonly IEltadorApiHandle _eltadorHandle;

        public EltadorMouseInputApi(IEltadorApiHandle eltadorHandle)
        {
            _eltadorHandle = eltadorHandle;
        }

        public EltadorResult SubscribeToMouseScrollEvent(
            EltadorAPI.EltadorCallbackMouseWheelDelta onMouseWheelChange, nint userData,
            out IDisposable subscriptionContext)
        {
            var onMouseWheelChangeDelegate = onMouseWheelChange.MakePinnedDelegate(out GCHandle pinnedDelegate);
            // The GCHandle from MakePinnedDelegate is wrapped and returned as subscriptionContext
            // before registration. The caller therefore gets it even when registration fails, and
            // decides when to dispose it.
            subscriptionContext = new CallbackHandleWrapper(pinnedDelegate);

            EltadorResult result = _eltadorHandle.Api.Eltador_RegisterScrollWheelDeltaCallback(_eltadorHandle.Instance,
                onMouseWheelChangeDelegate, userData);

            _eltadorHandle.HandleResult(result, nameof(SubscribeToMouseScrollEvent));
            return result;
        }
    }
}
