/*
 * Lists element categories as an enum whose values are implicit, 0 to 31 in declaration order.
 */
namespace Eltador.Cad.ExportedWorld;

public enum FamilyClass
{
    /// <summary>
    /// UNDEFINED is 0, the default; inserting a member anywhere before SKATTER renumbers every
    /// later member.
    /// </summary>
    UNDEFINED,
    DOOR,
    WALL,
    CEILING,
    WINDOW,
    PLANTING,
    STAIRS,
    RAILINGS,
    CASEWORK,
    LIGHTING_FIXTURES,
    PLUMBING_FIXTURES,
    CURTAIN_PANELS,
    CURTAIN_WALL_MULLION,
    CURTAIN_WALL_GRIDS,
    CURTAIN_ROOF_GRIDS,
    FURNITURE,
    FURNITURE_SYSTEMS,
    SPECIALTY_EQUIPMENT,
    COLUMNS,
    SITE,
    ENTOURAGE,
    EXTERNAL_MODEL,
    SOUNDSOURCE,
    ELTADOR_CAMERA,
    RPC,
    RPC_FOLIAGE,
    RPC_PEOPLE,
    VIEW,
    CAMERA,
    MODEL_GROUPS,
    REVIT_LINK,
    SKATTER,
}
