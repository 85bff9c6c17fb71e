/*
 * Kinds of material a CAD material can be.
 */
namespace Eltador.Cad.Materials;

public enum MaterialType
{
    Default,
    /// <summary>
    /// Standard has the same value as Default, 0, so the two compare equal.
    /// </summary>
    Standard = Default,
    Grass,
    Water,
    Foliage,
    Clearcoat,
    Carpet,
    SelfIlluminated,
    Glass
}
