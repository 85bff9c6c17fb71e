using Eltador.Cad.Materials;

namespace Eltador.Archicad.Plugin.Materials
{
    /// <summary>
    /// Default values that will be applied to material parameters
    /// if no alternative value was provided via material metadata parameters.
    /// </summary>
    public static class ArchicadMaterialParameterDefaults
    {
        /// <summary>
        /// Default value that should be used for the <see cref="StandardParameter.EmissionFactor"/>.
        /// </summary>
        public const float EmissionFactor = 50;

        /// <summary>
        /// Default value that should be used for the <see cref="StandardParameter.TransparencyThreshold"/>.
        /// </summary>
        public const float TransparencyThreshold = 0.95f;
    }
}
