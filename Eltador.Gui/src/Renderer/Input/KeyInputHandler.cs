/*
 * Tracks which keys are held in the renderer window by subscribing to a key-down and a key-up
 * callback for every scancode while the renderer runs. The constructor registers weak start and
 * stop handlers, and it subscribes at once if the renderer is already running. A start subscribes
 * again, and a stop disposes every subscription and empties the set. Key callbacks write the set
 * and IsKeyDown reads it, possibly from different threads, so both go through a lock on the set.
 * KeyStateChanged fires only when a key's recorded state actually flips.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Eltador.RendererApi;

namespace Eltador.Gui.Renderer.Input
{
    /// <summary>
    /// The keys held down in the renderer window, kept up to date through the renderer's key callbacks while it
    /// runs; none are held while it is stopped.
    /// </summary>
    public class KeyInputHandler
    {
        private readonly IEltadorInstance _eltadorInstance;
        /// <summary>
        /// Locked on itself in every access, because key callbacks and IsKeyDown callers can be on
        /// different threads.
        /// </summary>
        private readonly HashSet<KeyScancode> _pressedKeys = new HashSet<KeyScancode>();
        /// <summary>
        /// The disposal tokens of all current callbacks, up to two per scancode; disposing them is
        /// the only way the callbacks are removed.
        /// </summary>
        private readonly List<IDisposable> _subscriptions = new List<IDisposable>();

        public KeyInputHandler(IEltadorInstance eltadorInstance)
        {
            _eltadorInstance = eltadorInstance;
            eltadorInstance.AddStartedWeakEventHandler(OnEltadorStarted);
            eltadorInstance.AddStoppedWeakEventHandler(OnEltadorStopped);
            // The Started handler covers only later starts, so a renderer that is already running
            // has to be subscribed here.
            if (eltadorInstance.IsRunning)
            {
                Subscribe();
            }
        }

        /// <summary>
        /// Raised on the renderer's thread when a key goes down or up.
        /// </summary>
        public event EventHandler KeyStateChanged;

        public bool IsKeyDown(KeyScancode key)
        {
            lock (_pressedKeys)
            {
                return _pressedKeys.Contains(key);
            }
        }

        private void OnEltadorStarted(object sender, EventArgs e)
        {
            Subscribe();
        }

        private void OnEltadorStopped(object sender, EventArgs e)
        {
            Unsubscribe();
        }

        private void Subscribe()
        {
            // Drops any earlier subscriptions first, so a repeated start does not register every
            // callback twice.
            Unsubscribe();
            using var apiScope = _eltadorInstance.BeginApiScope();
            // Without a keyboard API nothing is tracked, and the set stays empty because
            // Unsubscribe has just cleared it.
            if (!apiScope.TryGetKeyboardInputApi(out var keyboardInputApi))
            {
                return;
            }

            // Distinct removes enum names that share one numeric value, so no scancode gets two
            // pairs of callbacks.
            foreach (var key in Enum.GetValues(typeof(KeyScancode)).Cast<KeyScancode>().Distinct())
            {
                // A failed subscription is skipped. If key-down fails the key never reads as down;
                // if only key-up fails, a pressed key stays down until the renderer stops.
                if (keyboardInputApi.SubscribeToKeyDownEvent(key, () => SetKeyState(key, true), out var keyDown) == EltadorResult.OK)
                {
                    _subscriptions.Add(keyDown);
                }
                if (keyboardInputApi.SubscribeToKeyUpEvent(key, () => SetKeyState(key, false), out var keyUp) == EltadorResult.OK)
                {
                    _subscriptions.Add(keyUp);
                }
            }
        }

        private void Unsubscribe()
        {
            // Every token is disposed before the list is cleared, so Subscribe can refill it from
            // empty.
            _subscriptions.ForEach(subscription => subscription.Dispose());
            _subscriptions.Clear();
            lock (_pressedKeys)
            {
                // Keys still held at a stop are forgotten, and no KeyStateChanged is raised for
                // them.
                _pressedKeys.Clear();
            }
        }

        private void SetKeyState(KeyScancode key, bool isDown)
        {
            bool changed;
            lock (_pressedKeys)
            {
                // HashSet.Add returns false for a key already present and Remove returns false for
                // a missing one, so two key-downs in a row raise the event once.
                changed = isDown ? _pressedKeys.Add(key) : _pressedKeys.Remove(key);
            }
            if (changed)
            {
                // Raised after the lock is released, so handlers never run while the set is
                // locked.
                KeyStateChanged?.Invoke(this, EventArgs.Empty);
            }
        }
    }
}
