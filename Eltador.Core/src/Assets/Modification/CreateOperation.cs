/*
 * Immutable record describing an asset to create: its definition, source, 4x4 double-precision
 * transform and parametric-options string.
 */
namespace Eltador.Assets.Modification
{
	public record CreateOperation : Eltador.RendererAssetLibrary.ICustomizationOperation
	{
		public AssetDefinition Definition { get; init; }
		public AssetSourceType Source { get; init; }
		public GlmSharp.dmat4 Transformation { get; init; }
		public string ParametricOptionsData { get; init; }
	}
}
