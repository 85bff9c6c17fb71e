namespace Eltador.Cad.Assets
{
    /// <summary>
    /// A family together with the asset it is linked to; <see cref="LinkedAsset"/> is null when no
    /// asset is linked.
    /// </summary>
    public sealed class FamilyWithLinkedAsset
    {
        public required Family Family { get; init; }
        public AssetReference LinkedAsset { get; init; }
    }
}
