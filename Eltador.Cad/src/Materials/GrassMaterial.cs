/*
 * Grass material with required albedo, basic reflection and straw settings and an optional,
 * nullable height setting.
 */
namespace Eltador.Cad.Materials
{
    /// <summary>
    /// Eltador's grass material.
    /// </summary>
    public sealed class GrassMaterial : Material
    {
        public required AlbedoSettings Albedo { get; set; }
        public required BasicReflectionSettings Reflection { get; set; }
        public HeightSettings? Height { get; set; }
        public required StrawSettings Straw { get; set; }
    }
}
