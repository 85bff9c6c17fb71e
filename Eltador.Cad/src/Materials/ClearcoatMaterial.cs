/*
 * Clear coat material with required albedo and full reflection settings plus an optional, nullable
 * height setting.
 */
namespace Eltador.Cad.Materials
{
    /// <summary>
    /// Eltador's clear coat material.
    /// </summary>
    public sealed class ClearcoatMaterial : Material
    {
        public required AlbedoSettings Albedo { get; set; }
        public required FullReflectionSettings Reflection { get; set; }
        public HeightSettings? Height { get; set; }
    }
}
