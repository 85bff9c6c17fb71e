using GlmSharp;

namespace Eltador.Cad.Materials
{
    /// <summary>
    /// Information about a material preview.
    /// </summary>
    public sealed class MaterialPreview
    {
        /// <summary>
        /// The material type.
        /// </summary>
        public required MaterialType MaterialType { get; init; }

        /// <summary>
        /// The RGB base color of the material.
        /// </summary>
        public required dvec3 Color { get; init; }
    }
}
