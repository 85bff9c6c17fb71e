namespace Eltador.Gui.Materials
{
    /// <summary>
    /// A window factory definition to create a material editor window.
    /// </summary>
    public interface IMaterialEditorWindowFactory
    {
        /// <summary>
        /// Opens a material editor window.
        /// </summary>
        void Show();

        /// <summary>
        /// Opens a material editor window modally.
        /// </summary>
        void ShowDialog();
    }
}
