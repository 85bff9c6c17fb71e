namespace Eltador.Gui.Panorama
{
    /// <summary>
    /// Defines behavior for the panorama selection window factory.
    /// </summary>

    public interface IPanoramaWindowFactory
    {
        #region Method

        /// <summary>
        /// Show the <see cref="PanoramaListWindow" />, which will display the Panorama list UI.
        /// </summary>
        /// <param name="viewModel">The panorama list view model.</param>
        /// <returns></returns>
        PanoramaListWindow Open(PanoramaListViewModel viewModel);

        /// <summary>
        /// Close the active panorama selection window.
        /// </summary>
        void Close();

        /// <summary>
        /// Gets the active panorama selection window.
        /// </summary>
        PanoramaListWindow ActiveWindow { get; }

        #endregion
    }
}
