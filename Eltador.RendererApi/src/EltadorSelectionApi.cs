/*
 * Forwards selection-mode, hover-highlight and selection-highlight requests to a native API
 * through one shared handle, and registers managed callbacks for selection status changes and
 * context-menu opening. Every method passes the handle's Instance along with its arguments, hands
 * the native result to HandleResult tagged with the method's name, and returns that same result
 * unchanged. Callback registration pins the delegate and returns a disposable wrapper around its
 * GC handle, which the caller keeps until native code should stop calling back.
 */
namespace Eltador.RendererApi
{
    using System;
    using static EltadorAPI;

    /// <summary>
    /// Wraps the native selection mode, hover and selection highlighting, and the selection and
    /// context-menu callbacks.
    /// </summary>
    internal class EltadorSelectionApi : IEltadorSelectionApi
    {
        /// <summary>
        /// Supplies both the native function table (Api) and the instance the calls act on; it
        /// comes from the constructor and nothing here disposes it.
        /// </summary>
        private readonly IEltadorApiHandle _eltadorHandle;

        public EltadorSelectionApi(IEltadorApiHandle eltadorHandle)
        {
            _eltadorHandle = eltadorHandle;
        }

        public EltadorResult GetSelectionModeEnabled(out bool enabled)
        {
            // enabled comes straight from the native out parameter, and nothing here checks r
            // before the caller can read it.
            var r = _eltadorHandle.Api.Eltador_GetSelectionModeEnabled(_eltadorHandle.Instance, out enabled);
            _eltadorHandle.HandleResult(r, nameof(GetSelectionModeEnabled));
            return r;
        }

        public EltadorResult SetSelectionModeEnabled(bool enabled)
        {
            var r = _eltadorHandle.Api.Eltador_SetSelectionModeEnabled(_eltadorHandle.Instance, enabled);
            _eltadorHandle.HandleResult(r, nameof(SetSelectionModeEnabled));
            return r;
        }

        public EltadorResult ActivateHoverEffect(uint modelId, uint instanceId)
        {
            // The model id and instance id together name one entity; they reach native code
            // unchecked, so unknown ids are handled, or not, on the native side.
            var r = _eltadorHandle.Api.Eltador_ActivateHoverEffect(_eltadorHandle.Instance, modelId, instanceId);
            _eltadorHandle.HandleResult(r, nameof(ActivateHoverEffect));
            return r;
        }

        public EltadorResult DeactivateHoverEffect(uint modelId, uint instanceId)
        {
            var r = _eltadorHandle.Api.Eltador_DeactivateHoverEffect(_eltadorHandle.Instance, modelId, instanceId);
            _eltadorHandle.HandleResult(r, nameof(DeactivateHoverEffect));
            return r;
        }

        public EltadorResult DeactivateAllHoverEffects()
        {
            // One native call clears every hover highlight, so the caller need not track which ids
            // were activated.
            var r = _eltadorHandle.Api.Eltador_DeactivateAllHoverEffects(_eltadorHandle.Instance);
            _eltadorHandle.HandleResult(r, nameof(DeactivateAllHoverEffects));
            return r;
        }

        public EltadorResult ActivateSelectionEffect(uint modelId, uint instanceId)
        {
            var r = _eltadorHandle.Api.Eltador_ActivateSelectionEffect(_eltadorHandle.Instance, modelId, instanceId);
            _eltadorHandle.HandleResult(r, nameof(ActivateSelectionEffect));
            return r;
        }

        public EltadorResult DeactivateSelectionEffect(uint modelId, uint instanceId)
        {
            var r = _eltadorHandle.Api.Eltador_DeactivateSelectionEffect(_eltadorHandle.Instance, modelId, instanceId);
            _eltadorHandle.HandleResult(r, nameof(DeactivateSelectionEffect));
            return r;
        }

        public EltadorResult DeactivateAllSelectionEffects()
        {
            var r = _eltadorHandle.Api.Eltador_DeactivateAllSelectionEffects(_eltadorHandle.Instance);
            _eltadorHandle.HandleResult(r, nameof(DeactivateAllSelectionEffects));
            return r;
        }

        /// <summary>
        /// A null callback is passed to native code as null with a null subscriptionContext,
        /// presumably to clear the registration. Otherwise the delegate is pinned until the
        /// returned context is disposed.
        /// </summary>
        public EltadorResult RegisterEntitySelectionStatusChangeCallback(EltadorCallbackEntitySelectionStatusChanged onEntitySelectionStatusChanged, out IDisposable subscriptionContext)
        {
            // Both start as null, so a null callback leaves the caller with a null
            // subscriptionContext that must be null-checked before disposing.
            EltadorCallbackEntitySelectionStatusChanged func = null;
            subscriptionContext = null;

            if (onEntitySelectionStatusChanged != null)
            {
                // Native code receives the pinned copy, not the original delegate, and it stays
                // reachable until the wrapper releases the GC handle.
                func = onEntitySelectionStatusChanged.MakePinnedDelegate(out var gcHandle);
                subscriptionContext = new CallbackHandleWrapper(gcHandle);
            }

            // The wrapper is already assigned before this call, so it is returned even when r
            // reports failure and still needs disposing.
            var r = _eltadorHandle.Api.Eltador_RegisterEntitySelectionStatusChangeCallback(_eltadorHandle.Instance, func);
            _eltadorHandle.HandleResult(r, nameof(RegisterEntitySelectionStatusChangeCallback));
            return r;
        }

        /// <summary>
        /// Same null and pinning rules as the selection callback.
        /// </summary>
        public EltadorResult RegisterContextMenuOpenCallback(EltadorCallbackContextMenuOpen onContextMenuOpen, out IDisposable subscriptionContext)
        {
            EltadorCallbackContextMenuOpen func = null;
            subscriptionContext = null;

            if (onContextMenuOpen != null)
            {
                // Same pinning step as the selection callback; each registration creates its own
                // GC handle and wrapper.
                func = onContextMenuOpen.MakePinnedDelegate(out var gcHandle);
                subscriptionContext = new CallbackHandleWrapper(gcHandle);
            }

            var r = _eltadorHandle.Api.Eltador_RegisterContextMenuOpenCallback(_eltadorHandle.Instance, func);
            _eltadorHandle.HandleResult(r, nameof(RegisterContextMenuOpenCallback));
            return r;
        }
    }
}
