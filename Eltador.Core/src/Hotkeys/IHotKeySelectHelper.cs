/*
 * Declares a hotkey selection helper driven by key-down and key-up arguments. The alias picks the
 * WPF KeyEventArgs because the Windows Forms namespace is imported as well.
 */
using System;
using System.Windows.Forms;
using System.Windows.Input;

using KeyEventArgs = System.Windows.Input.KeyEventArgs;

namespace Eltador.Hotkeys
{
    public interface IHotKeySelectHelper
    {
        event EventHandler StateChanged;

        Tuple<ModifierKeys, Keys> GetActiveSelection();

        bool IsDangerousHotKey();

        bool HasFullHotKey();

        void OnKeyDown(KeyEventArgs e);

        void OnKeyUp(KeyEventArgs e);

        void Reset();

        void Set(ModifierKeys modifierKeys, Keys key);
    }
}
