/*
 * Holds one TransformationStyle set at construction and exposes it through
 * ITextureTransformationStyleProvider; it cannot change afterwards.
 */
using Eltador.RendererApi;

namespace Eltador.Gui.Materials.Textures
{
	public class TextureTransformationStyleProvider : ITextureTransformationStyleProvider
	{
		public TransformationStyle TransformationStyle { get; }

		public TextureTransformationStyleProvider(TransformationStyle transformationStyle)
		{
			TransformationStyle = transformationStyle;
		}
	}
}
