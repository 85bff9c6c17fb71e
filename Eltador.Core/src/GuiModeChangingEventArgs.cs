/*
 * Adds a settable Cancel flag that handlers can set to veto the mode change.
 */
namespace Eltador
{
    public class GuiModeChangingEventArgs : GuiModeChangedEventArgs
    {
        public bool Cancel { get; set; }

        public GuiModeChangingEventArgs(GuiMode oldMode, GuiMode newMode) : base(oldMode, newMode)
        {
        }
    }
}
