/*
 * Holds the previous and new GUI mode, both fixed at construction.
 */
using System;

namespace Eltador
{
    public class GuiModeChangedEventArgs : EventArgs
    {
        public GuiMode OldMode { get; }

        public GuiMode NewMode { get; }

        public GuiModeChangedEventArgs(GuiMode oldMode, GuiMode newMode)
        {
            OldMode = oldMode;
            NewMode = newMode;
        }
    }
}
