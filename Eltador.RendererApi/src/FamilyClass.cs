/*
 * Lists family categories that classify model content, with UNDEFINED as the zero default;
 * ModelData and RpcData each carry one.
 */
namespace Eltador.RendererApi
{
    public enum FamilyClass
    {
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
        /// <summary>
        /// Values follow declaration order from zero, so inserting a member shifts every later
        /// number.
        /// </summary>
        MASSING
    }
}
