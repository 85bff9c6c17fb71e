/*
 * Material type ids that take their values from declaration order, General 0 through Const 7.
 * Inserting a member would renumber every later one.
 */
namespace Eltador.Archicad.ArchicadApi.Materials;

#pragma warning disable CA1069 // Enums values should not be duplicated
#pragma warning disable IDE1006 // Naming Styles
#pragma warning disable RCS1234 // Duplicate enum value.
public enum API_MaterTypeID
{
    APIMater_GeneralID,
    APIMater_SimpleID,
    APIMater_MatteID,
    APIMater_MetalID,
    APIMater_PlasticID,
    APIMater_GlassID,
    APIMater_GlowingID,
    APIMater_ConstID
}
#pragma warning restore CA1069
#pragma warning restore IDE1006
#pragma warning restore RCS1234
