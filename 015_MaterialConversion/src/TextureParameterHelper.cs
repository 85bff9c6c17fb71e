/*
 * Small texture helpers: a fallback for missing parameters, channel-count checks and a Y-flip
 * matrix.
 */
namespace MaterialConversion
{
	using GlmSharp;

	public static class TextureParameterHelper
	{
		/// <summary>
		/// Diagonal matrix that negates Y.
		/// </summary>
		public static readonly mat3 YFlipMatrix = new mat3(vec3.UnitX, -vec3.UnitY, vec3.UnitZ);

		public static TextureParameters GetOrDefaultParameters(TextureParameters parameters)
		{
			return parameters ?? TextureParameters.Default;
		}

		public static bool HasMultipleChannels(Bitmap2 bitmap)
		{
			return bitmap.Channels > 1;
		}

		public static bool HasAlphaChannel(Bitmap2 bitmap)
		{
			return bitmap.Channels == 4;
		}
	}
}
