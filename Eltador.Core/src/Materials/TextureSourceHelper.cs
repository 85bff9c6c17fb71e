/*
 * Sets the channel sources on prepared texture params. The diffuse slot reads Diffuse, and a
 * defined mask reads Mask when its file has a varying alpha channel, otherwise Diffuse.
 */
using Eltador.Cad.Materials;
using Eltador.Materials.Textures;
using Eltador.RendererApi;

namespace Eltador.Materials
{
	public class TextureSourceHelper
	{
		private readonly IAlphaMaskExtractor _alphaMaskExtractor;

		public TextureSourceHelper(IAlphaMaskExtractor alphaMaskExtractor)
		{
			_alphaMaskExtractor = alphaMaskExtractor;
		}

		public void SetTextureSources(ref TextureParams resultTexture)
		{
			resultTexture.DiffuseTexture.Source = TextureSlotParams.SlotSource.Diffuse;
			// Undefined mask slots keep their current source.
			if (resultTexture.MaskTexture.IsDefined)
			{
				resultTexture.MaskTexture.Source = _alphaMaskExtractor.HasAlphaChannel(resultTexture.MaskTexture.File)
					? TextureSlotParams.SlotSource.Mask
					: TextureSlotParams.SlotSource.Diffuse;
			}
		}
	}
}
