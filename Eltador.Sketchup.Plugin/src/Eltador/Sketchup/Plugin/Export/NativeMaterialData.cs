/*
 * Init-only bundle of a material's name, color, texture bitmap, texture size and opacity.
 */
using Eltador.Cad.Materials;
using GlmSharp;

namespace Eltador.Sketchup.Plugin.Export
{
	public class NativeMaterialData
	{
		public string Name { get; init; }
		public SerializedColor Color { get; init; }
		public BitmapTextureSource TextureSource { get; init; }
		public dvec2 TextureSize { get; init; }
		public double Opacity { get; init; }
	}
}
