/*
 * Carpet material combining required albedo, basic reflection and straw settings with an optional
 * height setting that may be null.
 */
namespace Eltador.Cad.Materials
{
    /// <summary>
    /// Eltador's carpet material.
    /// </summary>
    public sealed class CarpetMaterial : Material
    {
        public required AlbedoSettings Albedo { get; set; }
        public required BasicReflectionSettings Reflection { get; set; }
        public HeightSettings? Height { get; set; }
        public required StrawSettings Straw { get; set; }
    }
}
