using System;
using System.Windows.Input;
using Keys = System.Windows.Forms.Keys;
using HotKeyModifiers = Eltador.Hotkeys.ModifierKeys;

namespace Eltador.Gui.Hotkeys
{
    /// <summary>
    /// Builds a hotkey from the keys pressed: modifiers count while held, the first other key
    /// completes the selection, which then stays until <see cref="Reset"/> or <see cref="Set"/>.
    /// </summary>
    public class HotKeySelectionHelper : Eltador.Hotkeys.IHotKeySelectHelper
    {
        private HotKeyModifiers _modifiers;
        private Keys _key;

        public event EventHandler StateChanged;

        public Tuple<HotKeyModifiers, Keys> GetActiveSelection() => Tuple.Create(_modifiers, _key);

        public bool HasFullHotKey() => _key != Keys.None;

        /// <summary>
        /// A complete hotkey that would take keys used for typing or for closing windows: one
        /// without Ctrl, Alt or Win on anything but a function key, and Alt+F4.
        /// </summary>
        public bool IsDangerousHotKey()
        {
            if (!HasFullHotKey())
            {
                return false;
            }
            bool isFunctionKey = _key >= Keys.F1 && _key <= Keys.F24;
            bool hasCommandModifier = (_modifiers & (HotKeyModifiers.Control | HotKeyModifiers.Alt | HotKeyModifiers.Win)) != 0;
            return (!hasCommandModifier && !isFunctionKey) || (_modifiers == HotKeyModifiers.Alt && _key == Keys.F4);
        }

        public void OnKeyDown(KeyEventArgs e)
        {
            if (HasFullHotKey())
            {
                return;
            }
            Key key = e.Key == Key.System ? e.SystemKey : e.Key;
            _modifiers = (HotKeyModifiers)e.KeyboardDevice.Modifiers;
            if (!IsModifierKey(key))
            {
                _key = (Keys)KeyInterop.VirtualKeyFromKey(key);
            }
            StateChanged?.Invoke(this, EventArgs.Empty);
        }

        public void OnKeyUp(KeyEventArgs e)
        {
            if (HasFullHotKey())
            {
                return;
            }
            _modifiers = (HotKeyModifiers)e.KeyboardDevice.Modifiers;
            StateChanged?.Invoke(this, EventArgs.Empty);
        }

        public void Reset()
        {
            Set(HotKeyModifiers.None, Keys.None);
        }

        public void Set(HotKeyModifiers modifierKeys, Keys key)
        {
            _modifiers = modifierKeys;
            _key = key;
            StateChanged?.Invoke(this, EventArgs.Empty);
        }

        private static bool IsModifierKey(Key key)
        {
            switch (key)
            {
                case Key.LeftCtrl:
                case Key.RightCtrl:
                case Key.LeftAlt:
                case Key.RightAlt:
                case Key.LeftShift:
                case Key.RightShift:
                case Key.LWin:
                case Key.RWin:
                    return true;
                default:
                    return false;
            }
        }
    }
}
