using Eltador.RendererApi;

namespace Eltador.Materials
{
    public static class GrassParamsExtensions
    {
        /// <summary>
        /// Carpet is grass drawn with the carpet texture type (<see cref="GrassTextureType.CARPET"/>,
        /// stored in the blade texture field); height, variation and the other values are kept.
        /// </summary>
        public static GrassParams ConvertToCarpetMaterial(this GrassParams grassParams)
        {
            grassParams.textureType = (TEXTURE_TYPE)GrassTextureType.CARPET;
            return grassParams;
        }
    }
}
