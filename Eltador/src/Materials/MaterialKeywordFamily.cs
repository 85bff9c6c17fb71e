/*
 * Broader groups for material keywords; Undefined comes first, so it is the default value, 0.
 */
namespace Eltador.Materials
{
    public enum MaterialKeywordFamily
    {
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
