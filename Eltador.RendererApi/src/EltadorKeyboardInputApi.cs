/*
 * Subscribes managed callbacks to native key-down, key-up and input-device-change events, and
 * reads the current input device. Each subscribe method pins the delegate through
 * MakePinnedDelegate and wraps the resulting GCHandle in an IDisposable for the caller. It then
 * registers the pinned delegate with the native API and passes the result to HandleResult before
 * returning it. The subscription context the caller receives holds the handle that keeps the
 * delegate reachable while native code may still call it.
 */
using System;
using System.Runtime.InteropServices;
using static Eltador.RendererApi.EltadorAPI;

namespace Eltador.RendererApi
{
    internal class EltadorKeyboardInputApi : IEltadorKeyboardInputApi
    {
        private readonly IEltadorApiHandle _eltadorHandle;

        public EltadorKeyboardInputApi(IEltadorApiHandle eltadorHandle)
        {
            _eltadorHandle = eltadorHandle;
        }

        public EltadorResult SubscribeToKeyDownEvent(KeyScancode key,
            EltadorCallbackKeyStateChange onKeyStateChange,
            out IDisposable subscriptionContext)
        {
            EltadorCallbackKeyStateChange pinnedOnKeyStateChangeDelegate =
                onKeyStateChange.MakePinnedDelegate(out GCHandle delegateHandle);
            // The context is created before the native call, so it is handed out even when
            // registration returns a non-OK result.
            subscriptionContext = new CallbackHandleWrapper(delegateHandle);

            EltadorResult result =
                _eltadorHandle.Api.Eltador_RegisterKeyDownCallback(_eltadorHandle.Instance, key,
                    pinnedOnKeyStateChangeDelegate);
            // The raw result is still returned after HandleResult, letting callers branch on it
            // themselves.
            _eltadorHandle.HandleResult(result, nameof(SubscribeToKeyDownEvent));

            return result;
        }

        public EltadorResult SubscribeToKeyUpEvent(KeyScancode key,
            EltadorCallbackKeyStateChange onKeyStateChange,
            out IDisposable subscriptionContext)
        {
            EltadorCallbackKeyStateChange pinnedOnKeyStateChangeDelegate =
                onKeyStateChange.MakePinnedDelegate(out GCHandle delegateHandle);
            // Same steps as the key-down subscription; only the native register call differs.
            subscriptionContext = new CallbackHandleWrapper(delegateHandle);

            EltadorResult result =
                _eltadorHandle.Api.Eltador_RegisterKeyUpCallback(_eltadorHandle.Instance, key,
                    pinnedOnKeyStateChangeDelegate);
            _eltadorHandle.HandleResult(result, nameof(SubscribeToKeyUpEvent));

            return result;
        }

        public EltadorResult SubscribeToInputDeviceChangedEvent(EltadorCallbackInputDeviceChange onInputeDeviceChanged,
            out IDisposable subscriptionContext)
        {
            EltadorCallbackInputDeviceChange pinnedOnInputDeviceChangedDelegate =
                onInputeDeviceChanged.MakePinnedDelegate(out GCHandle delegateHandle);
            // The pinned copy, not the caller's original delegate, is what native code receives
            // below.
            subscriptionContext = new CallbackHandleWrapper(delegateHandle);

            EltadorResult result = _eltadorHandle.Api.Eltador_RegisterInputDeviceChangeCallback(
                _eltadorHandle.Instance,
                pinnedOnInputDeviceChangedDelegate);
            _eltadorHandle.HandleResult(result, nameof(SubscribeToInputDeviceChangedEvent));

            return result;
        }

        public EltadorResult GetInputDevice(out EltadorInputDevice inputDevice)
        {
            // No delegate is pinned here; the device comes back directly through the out
            // parameter, and the result goes through the same HandleResult path as the
            // subscriptions.
            EltadorResult result = _eltadorHandle.Api.Eltador_GetInputDevice(_eltadorHandle.Instance, out inputDevice);
            _eltadorHandle.HandleResult(result, nameof(GetInputDevice));

            return result;
        }
    }
}
