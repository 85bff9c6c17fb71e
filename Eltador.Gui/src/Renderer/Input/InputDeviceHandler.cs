/*
 * Tracks the renderer's current input device as an observable property. It subscribes to the
 * keyboard input API's device-changed callback whenever the instance starts, and at construction
 * if it is already running. The subscription is dropped when the instance stops, and the current
 * device is read right after subscribing.
 */
using System;
using Eltador.RendererApi;

namespace Eltador.Gui.Renderer.Input
{
    /// <summary>
    /// The input device the renderer currently takes its input from (mouse and keyboard, game pad,
    /// 3D mouse...), kept up to date through the renderer's device change callback while it runs.
    /// </summary>
    public class InputDeviceHandler : ObservableObject
    {
        private readonly IEltadorInstance _eltadorInstance;
        private IDisposable _subscription;
        private EltadorInputDevice _inputDevice;

        public InputDeviceHandler(IEltadorInstance eltadorInstance)
        {
            _eltadorInstance = eltadorInstance;
            // Weak handlers, so the instance's events do not by themselves keep this object alive.
            eltadorInstance.AddStartedWeakEventHandler(OnEltadorStarted);
            eltadorInstance.AddStoppedWeakEventHandler(OnEltadorStopped);
            if (eltadorInstance.IsRunning)
            {
                Subscribe();
            }
        }

        public EltadorInputDevice InputDevice
        {
            get => _inputDevice;
            private set => SetProperty(ref _inputDevice, value);
        }

        private void OnEltadorStarted(object sender, EventArgs e)
        {
            Subscribe();
        }

        private void OnEltadorStopped(object sender, EventArgs e)
        {
            _subscription?.Dispose();
            _subscription = null;
        }

        private void Subscribe()
        {
            // The API scope is disposed when Subscribe returns. Without the keyboard API nothing
            // is subscribed and InputDevice keeps its last value.
            using var apiScope = _eltadorInstance.BeginApiScope();
            if (!apiScope.TryGetKeyboardInputApi(out var keyboardInputApi))
            {
                return;
            }

            // Any earlier subscription is dropped first, so repeated starts leave only one
            // callback registered.
            _subscription?.Dispose();
            keyboardInputApi.SubscribeToInputDeviceChangedEvent(device => InputDevice = device, out _subscription);
            // Subscribing before the initial read means a change between the two is still
            // reported; a non-OK result leaves the previous value in place.
            if (keyboardInputApi.GetInputDevice(out var inputDevice) == EltadorResult.OK)
            {
                InputDevice = inputDevice;
            }
        }
    }
}
