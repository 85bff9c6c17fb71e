using GlmSharp;
using System;

namespace Eltador.RendererApi
{
    /// <summary>
    /// Observes mouse events relevant for navigating the renderer view.
    /// </summary>
	public interface IEltadorMouseInputApi
    {
        /// <summary>
        /// Provides info for the given eltador instance on a mouse wheel event which would directly affect the render view.
        /// </summary>
        /// <param name="onMouseWheelChange">This function is called whenever the simulator would change the camera position by them mouse wheel. This can be registerd null to unregister the callback.</param>
        /// <param name="userData">A user data buffer that will be passed via callback. This is allowed to be null.</param>
        /// <param name="subscriptionContext">An object that represents the event subscription. Dispose the object to end the subscription.</param>
        EltadorResult SubscribeToMouseScrollEvent(EltadorAPI.EltadorCallbackMouseWheelDelta onMouseWheelChange, IntPtr userData, out System.IDisposable subscriptionContext);
    }
}
