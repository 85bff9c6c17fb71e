namespace Eltador.Archicad.ArchicadApi.Materials;

public static class ArchicadMaterialParameterDefaults
{
    /// <summary>
    /// Emission factor used for libpart 2245948294 parameter "em" when Archicad does not accurately
    /// provide "em" so we use 50. This value was suggested by Archicad support.
    /// </summary>
    public const float EmissionFactor = 50.0f;
    /// <summary>
    /// Threshold compared against a material's transparency, between 0 and 1.
    /// </summary>
    public const float TransparencyThreshold = 0.95f;
}
