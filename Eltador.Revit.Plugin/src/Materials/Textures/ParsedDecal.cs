/*
 * Holds a decal's Revit element id together with the material and position parsed for it.
 */
using Autodesk.Revit.DB;

using Eltador.Cad.ExportedWorld;
using Eltador.Cad.Materials;

using Material = Eltador.Cad.Materials.Material;

namespace Eltador.Revit.Plugin.Materials.Textures
{
    public class ParsedDecal
    {
        public ElementId Id { get; set; }
        public Material Material { get; set; }
        public DecalPosition Position { get; set; }
    }
}
