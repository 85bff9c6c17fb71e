namespace Eltador.Gui.AboutBox
{
    /// <summary>
    /// A parameterless factory definition to create an about box window.
    /// </summary>
    public interface IAboutBoxWindowFactory
    {
        /// <summary>
        /// Opens an about box window modally.
        /// </summary>
        void ShowDialog();
    }
}
