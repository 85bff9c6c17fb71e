namespace Eltador.Gui.Assets
{
    /// <summary>
    /// Defines behavior for the asset library browser window factory.
    /// </summary>
    public interface IAssetLibraryBrowserFactory
    {
        #region Methods

        /// <summary>
        /// Show the <see cref="AssetLibraryBrowserWindow" />, which will display the AssetLibrary UI.
        /// </summary>
        AssetLibraryBrowserWindow Show();

        /// <summary>
        /// Close the active asset library browser.
        /// </summary>
        void Close();

        #endregion
    }
}
