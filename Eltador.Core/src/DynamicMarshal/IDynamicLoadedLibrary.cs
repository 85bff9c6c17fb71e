namespace Eltador.DynamicMarshal
{
    /// <summary>
    /// A native library that is bound at run time and can be loaded and released while the binding
    /// stays alive (see <see cref="DynamicMarshalBuilder"/>).
    /// </summary>
    public interface IDynamicLoadedLibrary
    {
        /// <summary>
        /// Full path of the native library.
        /// </summary>
        string FilePath { get; }

        /// <summary>
        /// Whether the library is loaded now.
        /// </summary>
        bool IsLoaded { get; }

        /// <summary>
        /// Loads the library; does nothing when it is loaded already.
        /// </summary>
        void Load();

        /// <summary>
        /// Releases the library; the next call through the binding loads it again.
        /// </summary>
        void Unload();
    }
}
