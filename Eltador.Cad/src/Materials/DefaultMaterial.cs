/*
 * General material with required albedo and full reflection settings; height and transparency are
 * optional and stay null unless set.
 */
namespace Eltador.Cad.Materials
{
    /// <summary>
    /// Eltador's default material.
    /// </summary>
    public sealed class DefaultMaterial : Material
    {
        public required AlbedoSettings Albedo { get; set; }
        public required FullReflectionSettings Reflection { get; set; }
        public HeightSettings? Height { get; set; }
        public TransparencySettings? Transparency { get; set; }
    }
}
