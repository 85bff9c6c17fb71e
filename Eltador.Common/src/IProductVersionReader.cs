namespace Eltador {
    /// <summary>
    ///     A governing abstraction for <see cref="EltadorProductVersionReader"/>.
    /// </summary>
    public interface IProductVersionReader {
        /// <summary>
        /// Returns the product version as a string; the shown contract leaves its format open, so
        /// callers should not parse it by assumption.
        /// </summary>
        string ReadVersion();
    }
}
