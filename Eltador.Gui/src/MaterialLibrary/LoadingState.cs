namespace Eltador.Gui.MaterialLibrary
{
    /// <summary>
    /// Defines the loading state of a field.
    /// </summary>
    public enum LoadingState
    {
        /// <summary>
        /// Data are currently loading.
        /// </summary>
        Loading,

        /// <summary>
        /// Data are loaded.
        /// </summary>
        Loaded,

        /// <summary>
        /// Loading data failed.
        /// </summary>
        LoadingFailed,
    }
}
