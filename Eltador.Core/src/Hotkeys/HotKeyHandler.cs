using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Interop;
using Eltador.EltadorSettings;

namespace Eltador.Hotkeys
{
    /// <summary>
    /// Makes the system-wide hotkeys and receives their key presses through a hidden window.
    /// Claiming registers the active hotkeys with Windows, releasing suppresses them so that other
    /// programs may use the keys.
    /// </summary>
    public class HotKeyHandler : IHotKeyHandler, IDisposable
    {
        private const int WmHotKey = 0x0312;

        private readonly List<HotKey> _hotKeys = new List<HotKey>();
        private HwndSource _window;
        private bool _isClaimed;

        public IHotKey CreateHotKey(ICurrentSingleSetting<int> modifierKeys, ICurrentSingleSetting<int> pureKey)
        {
            var hotKey = new HotKey(GetWindow().Handle, _hotKeys.Count + 1, modifierKeys, pureKey);
            _hotKeys.Add(hotKey);
            if (_isClaimed)
            {
                hotKey.Activate();
            }

            return hotKey;
        }

        public Task ClaimHotkeysAsync()
        {
            _isClaimed = true;
            foreach (var hotKey in _hotKeys)
            {
                hotKey.Activate();
            }

            return Task.CompletedTask;
        }

        public Task ReleaseHotkeysAsync()
        {
            _isClaimed = false;
            foreach (var hotKey in _hotKeys)
            {
                hotKey.Suppress();
            }

            return Task.CompletedTask;
        }

        public void Dispose()
        {
            foreach (var hotKey in _hotKeys)
            {
                hotKey.Deactivate();
            }

            _window?.Dispose();
            _window = null;
        }

        private HwndSource GetWindow()
        {
            if (_window == null)
            {
                // Made only to receive the hot keys' messages: it is never shown (no WS_VISIBLE style).
                _window = new HwndSource(new HwndSourceParameters("EltadorHotKeys") { WindowStyle = 0 });
                _window.AddHook(WndProc);
            }

            return _window;
        }

        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (msg == WmHotKey)
            {
                var hotKey = _hotKeys.Find(h => h.Id == wParam.ToInt32());
                if (hotKey != null)
                {
                    hotKey.OnPressed();
                    handled = true;
                }
            }

            return IntPtr.Zero;
        }
    }
}
