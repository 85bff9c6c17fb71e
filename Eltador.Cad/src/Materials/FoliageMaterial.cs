/*
 * Foliage material with required albedo and basic reflection; height and transparency are
 * optional, and transparency can only be a mask texture.
 */
namespace Eltador.Cad.Materials
{
    /// <summary>
    /// Eltador's foliage material.
    /// </summary>
    public sealed class FoliageMaterial : Material
    {
        public required AlbedoSettings Albedo { get; set; }
        public required BasicReflectionSettings Reflection { get; set; }
        public HeightSettings? Height { get; set; }
        public MaskTextureTransparencySettings? Transparency { get; set; }
    }
}
