/*
 * Self-illuminated material with required albedo, basic reflection and illumination settings, an
 * optional height, and optional transparency that can only be a mask texture.
 */
namespace Eltador.Cad.Materials
{
    /// <summary>
    /// Eltador's self illumination material.
    /// </summary>
    public sealed class SelfIlluminatedMaterial : Material
    {
        public required AlbedoSettings Albedo { get; set; }
        public required BasicReflectionSettings Reflection { get; set; }
        public HeightSettings? Height { get; set; }
        public MaskTextureTransparencySettings? Transparency { get; set; }
        public required IlluminationSettings Illumination { get; set; }
    }
}
