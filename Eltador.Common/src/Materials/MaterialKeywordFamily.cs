/*
 * Defines material keyword families as an enum whose members get implicit integer values from
 * zero, in the order they are declared.
 */
namespace Eltador.Materials
{
    /// <summary>
    /// Collection of keyword families.
    /// </summary>
    public enum MaterialKeywordFamily
    {
        /// <summary>
        /// Undefined is zero, so any default or unset family value resolves here.
        /// </summary>
        Undefined,
        Carpet,
        Ceramic,
        Clearcoat,
        Cloth,
        Emissive,
        Foliage,
        Frosted,
        Glass,
        Glazing,
        Grass,
        Marble,
        Metal,
        Mirror,
        Plastic,
        Polished,
        Water,
    }
}
