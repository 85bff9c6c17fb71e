using GlmSharp;

namespace Eltador.Cad.Views;

/// <summary>
/// Represents the global section planes setting.
/// </summary>
public sealed class GlobalSectionPlanes
{
    /// <summary>
    /// Gets a <c>double[4]</c> array, where the first three items represent
    /// a normal (x, y, z) and the fourth represents an offset.
    /// Supports up to 6 clipping planes. Set an empty collection to reset
    /// to the default, which is no clipping.
    /// </summary>
    public required dvec4[] SectionPlanes { get; init; }

    /// <summary>
    /// Turns a nullable <c>double4</c> value into <see cref="GlobalSectionPlanes"/>.
    /// </summary>
    /// <param name="plane">The value to convert.</param>
    /// <returns>The converted value.</returns>
    public static explicit operator GlobalSectionPlanes(dvec4? plane)
    {
        // A null plane yields an empty array rather than null, which means no clipping; a value
        // yields exactly one plane, so this conversion never produces more than one of the six
        // supported planes.
        return new GlobalSectionPlanes
        {
            SectionPlanes = plane.HasValue ? [plane.Value] : []
        };
    }
}
