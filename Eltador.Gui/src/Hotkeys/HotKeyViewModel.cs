using System;
using System.Collections.Generic;
using Eltador.Hotkeys;
using Keys = System.Windows.Forms.Keys;
using ModifierKeys = Eltador.Hotkeys.ModifierKeys;

namespace Eltador.Gui.Hotkeys
{
    /// <summary>
    /// A system-wide hotkey for the settings pages: its key stroke as text and whether it is on.
    /// </summary>
    public class HotKeyViewModel : ViewModelBase
    {
        public HotKeyViewModel(IHotKey hotKey)
        {
            HotKey = hotKey;
            HotKey.RegistrationChanged += (sender, args) =>
            {
                RaisePropertyChanged(nameof(KeyStrokeText));
                RaisePropertyChanged(nameof(IsActive));
            };
        }

        public IHotKey HotKey { get; }

        public string KeyStrokeText => Format(HotKey.KeyStroke);

        public bool IsActive => HotKey.IsActive;

        /// <summary>
        /// "Ctrl + Shift + F11"; the modifiers alone while no key is chosen, empty for none.
        /// </summary>
        public static string Format(Tuple<ModifierKeys, Keys> keyStroke)
        {
            var parts = new List<string>();
            if (keyStroke.Item1.HasFlag(ModifierKeys.Control))
            {
                parts.Add("Ctrl");
            }
            if (keyStroke.Item1.HasFlag(ModifierKeys.Alt))
            {
                parts.Add("Alt");
            }
            if (keyStroke.Item1.HasFlag(ModifierKeys.Shift))
            {
                parts.Add("Shift");
            }
            if (keyStroke.Item1.HasFlag(ModifierKeys.Win))
            {
                parts.Add("Win");
            }
            if (keyStroke.Item2 != Keys.None)
            {
                parts.Add(keyStroke.Item2.ToString());
            }
            return string.Join(" + ", parts);
        }
    }
}
