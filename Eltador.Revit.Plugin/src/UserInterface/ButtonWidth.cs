namespace Eltador.Revit.Plugin.UserInterface
{
    /// <summary>
    /// When selecting a width remember that each Revit batch button takes
    /// up 4 chars in between one another, and some space in the side (to the right edge and left edge).
    /// When choosing the width be sure that it is possible to fit in at least one button.
    /// Remember that we are incredibly limited for space unlike other programs.
    /// If needed we can introduce multiple panels for related commands
    /// instead of one for everything.
    /// </summary>
    public enum ButtonWidth
    {
        /// <summary>
        /// Width in characters, holding one button plus the four-character gaps and edge margins.
        /// </summary>
        Short = 10,

        Normal = 16,

        Wide = 24
    }
}
