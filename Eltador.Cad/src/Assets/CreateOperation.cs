using GlmSharp;

namespace Eltador.Cad.Assets
{
    /// <summary>
    /// Places a new instance of the asset with the given transformation.
    /// </summary>
    public sealed record CreateOperation : ICadAssetOperation
    {
        public required PlaceableAsset Asset { get; init; }
        public required dmat4 Transformation { get; init; }
        public string ParametricOptionsData { get; init; }
    }
}
