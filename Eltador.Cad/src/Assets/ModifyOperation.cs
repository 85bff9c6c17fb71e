using Eltador.Cad.FlatWorld;
using GlmSharp;

namespace Eltador.Cad.Assets
{
    /// <summary>
    /// Gives a placed asset instance a new transformation and parametric options.
    /// </summary>
    public sealed record ModifyOperation : ICadAssetOperation
    {
        public required FlatWorldContentInstanceId AssetInstanceId { get; init; }
        public required dmat4 Transformation { get; init; }
        public string ParametricOptionsData { get; init; }
    }
}
