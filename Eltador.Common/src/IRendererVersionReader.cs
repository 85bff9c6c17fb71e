namespace Eltador {
    /// <summary>
    ///     A governing abstraction for <see cref="EltadorRendererVersionReader"/>.
    /// </summary>
    public interface IRendererVersionReader {
        /// <summary>
        /// Returns the renderer version as a string, in the same form as the product reader, with
        /// no format given.
        /// </summary>
        string ReadVersion();
    }
}
