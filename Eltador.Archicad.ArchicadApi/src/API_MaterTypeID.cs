/*
 * Enumerates the material kinds carried in the MType field of both material parameter structs,
 * each with a fixed integer value.
 */
namespace Eltador.Archicad.ArchicadApi
{
    public enum API_MaterTypeID
    {
        APIMater_GeneralID = 0,
        APIMater_SimpleID = 1,
        APIMater_MatteID = 2,
        APIMater_MetalID = 3,
        APIMater_PlasticID = 4,
        APIMater_GlassID = 5,
        APIMater_GlowingID = 6,
        APIMater_ConstID = 7
    }
}
