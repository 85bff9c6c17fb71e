/*
 * Mutable holder of a decal's element id, its parsed material and its decal position.
 */
using Autodesk.Revit.DB;
using Eltador.Cad.ExportedWorld;
using Eltador.Cad.Materials;

namespace Eltador.Revit.Plugin.Materials.Textures;

public class ParsedDecal
{
    public ElementId Id { get; set; }
    public Eltador.Cad.Materials.Material Material { get; set; }
    public DecalPosition Position { get; set; }
}
