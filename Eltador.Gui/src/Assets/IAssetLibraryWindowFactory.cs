namespace Eltador.Gui.Assets
{
    /// <summary>
    /// A window factory definition to open and close the asset library window.
    /// </summary>
    public interface IAssetLibraryWindowFactory
    {
        /// <summary>
        /// Opens the asset library window.
        /// </summary>
        /// <returns>The asset library window.</returns>
        InteropWindow Show();

        /// <summary>
        /// Closes the asset library window.
        /// </summary>
        void Close();
    }
}
