using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;

namespace Eltador.RendererApi
{
    /// <summary>
    /// Handles low-level access to the Eltador Renderer.
    /// </summary>
    /// <remarks>
    /// This class provides a partial abstraction over the Eltador Renderer handle,
    /// and should rarely, if ever, be used by domain logic.
    /// 
    /// <h2>Renderer Execution Lifetime</h2>
    /// 
    /// <para>
    /// The control flow when starting an Eltador Renderer instance is as follows:
    /// </para>
    /// <para>
    /// * If the Renderer is being instantiated, the execution of this program is blocked
    ///   until the Renderer is shut down.<br/>
    /// * <see cref="EltadorApiHandle.Invalidate"/> is called when the Renderer has shut down.
    ///   For logical consistency, <see cref="EltadorApiHandle.Instance"/> is also set to
    ///   <c>nint.zero</c>.
    /// </para>
    /// 
    /// <h2>Re-scheduling calls through the Renderer</h2>
    /// 
    /// <para>
    /// When we need to call the API from within a callback that the renderer GUI thread has
    /// initiated, usually via the <see cref="Eltador.RendererApi.Bridge.EltadorNativeBridge"/>,
    /// those calls will generally cause a deadlock, as the renderer GUI thread is blocked
    /// waiting for the callback to return, whilst the callback just tries to make the Renderer
    /// provide some information and waits for the Renderer GUI thread to handle the request.
    /// </para>
    /// <para>
    /// To solve this deadlock scenario, we use the "re-scheduling" paradigm: instead of calling using
    /// the <see cref="IEltadorApiHandle"/> in the callback, for example
    /// <see cref="Eltador.RendererApi.Bridge.EltadorSrlBridge.OnEntityInteraction"/>, we use the
    /// Dispatcher (via <see cref="Dispatcher"/>) - (modified and taken from
    /// <see cref="System.Windows.Threading.Dispatcher"/>) to schedule a call.
    /// </para>
    /// <para>
    /// This works, as we can leverage the knowledge that there's another GUI thread active,
    /// which is the Eltador Renderer's GUI thread, and we can use the Invoke/BeginInvoke
    /// pattern to do API calls from a non-default GUI thread, i.e. everything but the one
    /// the handle was instantiated in.
    /// </para>
    /// </remarks>
    internal interface IEltadorApiHandle : IDisposable
    {
        /// <remarks>
        /// <para>
        /// Until the value property is set to <c>nint.zero</c>,
        /// its value is undefined if the renderer is stopped.
        /// 
        /// This is because functions declared as <c>async</c> cannot use
        /// <c>[MethodImpl(MethodImplOptions.Synchronized)]</c>.
        /// </para>
        /// </remarks>
        nint Instance { get; }

        /// <summary>
        /// The native entry points that are called through this handle.
        /// </summary>
        IEltadorApiNative Api { get; }

        /// <summary>
        /// Called once the renderer has shut down; Instance is then also reset to zero.
        /// </summary>
        void Invalidate();
        
        /// <summary>
        /// CallerMemberName fills in the calling method's name automatically, so callers pass only
        /// the result.
        /// </summary>
        void HandleResult(EltadorResult result, [CallerMemberName] string methodName = null);
    }
}
