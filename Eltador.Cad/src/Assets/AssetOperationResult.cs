namespace Eltador.Cad.Assets
{
    /// <summary>
    /// The outcome of one <see cref="ICadAssetOperation"/>.
    /// </summary>
    public sealed class AssetOperationResult
    {
        private AssetOperationResult(Exception error)
        {
            Error = error;
        }

        /// <summary>
        /// Gets the result of an operation which succeeded.
        /// </summary>
        public static AssetOperationResult Success { get; } = new(null);

        /// <summary>
        /// Gets a value for whether the operation succeeded.
        /// </summary>
        public bool WasSuccessful => Error == null;

        /// <summary>
        /// Gets the reason of a failed operation; null when it succeeded.
        /// </summary>
        public Exception Error { get; }

        /// <summary>
        /// Creates the result of an operation which failed with <paramref name="error"/>.
        /// </summary>
        public static AssetOperationResult Exception(Exception error)
        {
            ArgumentNullException.ThrowIfNull(error);
            return new(error);
        }
    }
}
