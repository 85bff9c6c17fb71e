using Eltador.RendererApi;

namespace Eltador.Materials
{
    /// <summary>
    /// Reads the Eltador material kind back out of renderer material parameters, the reverse of
    /// what the export material creator writes: carpet is grass with the carpet grass texture, and
    /// a self-illuminated material is a default material with an emissive strength.
    /// </summary>
    public static class EltadorMaterialTypeConverter
    {
        /// <summary>
        /// Renderer types without a kind of their own are read as <see cref="EltadorMaterialType.DEFAULT"/>.
        /// </summary>
        public static EltadorMaterialType ConvertFromRenderingApiMaterial(MaterialParameter material)
        {
            switch ((MaterialType)(int)material.materialType)
            {
                case MaterialType.GRASS:
                    return material.grassParams.textureType == (TEXTURE_TYPE)GrassTextureType.CARPET
                        ? EltadorMaterialType.CARPET
                        : EltadorMaterialType.GRASS;
                case MaterialType.WATER:
                    return EltadorMaterialType.WATER;
                case MaterialType.FOLIAGE:
                    return EltadorMaterialType.FOLIAGE;
                case MaterialType.CLEARCOAT:
                    return EltadorMaterialType.CLEARCOAT;
                default:
                    return material.emissiveStrength > 0
                        ? EltadorMaterialType.SELF_ILLUMINATED
                        : EltadorMaterialType.DEFAULT;
            }
        }
    }
}
