namespace Eltador.Cad.Assets
{
    /// <summary>
    /// Identifies an asset by its id and source. Two references to the same asset are equal.
    /// </summary>
    public sealed record AssetReference
    {
        public required Guid Id { get; init; }
        public required AssetSourceType AssetSource { get; init; }
    }
}
