/*
 * Flag bits combine with OR, for example Control | Shift = 2 | 4 = 6; None is 0.
 */
using System;

namespace Eltador.Hotkeys
{
    [Flags]
    public enum ModifierKeys
        : uint
    {
        None = 0,

        Alt = 1,

        Control = 2,

        Shift = 4,

        Win = 8
    }
}
