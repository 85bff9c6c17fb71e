using Eltador.Cad.FlatWorld;

namespace Eltador.Cad.Assets
{
    /// <summary>
    /// Removes a placed asset instance.
    /// </summary>
    public sealed record DeleteOperation : ICadAssetOperation
    {
        public required FlatWorldContentInstanceId AssetInstanceId { get; init; }
    }
}
