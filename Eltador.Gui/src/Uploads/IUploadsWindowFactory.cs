namespace Eltador.Gui.Uploads
{
    /// <summary>
    /// Opens and closes the single screenshot uploads window and exposes the one currently active.
    /// </summary>
    public interface IUploadsWindowFactory
    {
        #region Properties

        /// <summary>
        /// Gets the active uploads window.
        /// </summary>
        UploadsWindow ActiveWindow { get; }

        #endregion

        #region Methods

        /// <summary>
        /// Show the <see cref="UploadsWindow" />, which will display the Screenshot UI.
        /// </summary>
        UploadsWindow Open();

        /// <summary>
        /// Close the active screenshot uploads window.
        /// </summary>
        void Close();

        #endregion
    }
}
