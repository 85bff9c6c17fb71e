/*
 * Material keywords, including spelling variants such as Aluminium and Aluminum and narrower terms
 * such as ShortGrass beside Grass. The values are implicit, so inserting a member shifts the
 * numbers of all members after it.
 */
namespace Eltador.Materials
{
    public enum MaterialKeyword
    {
        Acryl,
        Aluminium,
        Aluminum,
        Carpaint,
        Clearcoat,
        Ceramic,
        Chrome,
        Cloth,
        Copper,
        Emissive,
        Fabric,
        Foliage,
        Frosted,
        Glass,
        Glazing,
        Grass,
        Leaf,
        LongCarpet,
        Marble,
        Metal,
        Mirror,
        Ocean,
        Polished,
        Plastic,
        River,
        ShortCarpet,
        ShortGrass,
        SolidGlass,
        Steel,
        TallGrass,
        Vegetation,
        Water,
        WildGrass
    }
}
