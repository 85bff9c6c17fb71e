/*
 * Two grass texture kinds, grass and carpet, with implicit values 0 and 1.
 */
namespace Eltador.FileFormats.ExchangeableMaterials
{
    public enum ExchangeableGrassTextureType
    {
        GRASS,
        CARPET
    }
}
