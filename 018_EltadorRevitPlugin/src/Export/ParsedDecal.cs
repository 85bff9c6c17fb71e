/*
 * Holds one decal found during export: its element id, its material and its placement.
 */
using Autodesk.Revit.DB;
using Eltador.Cad.ExportedWorld;
using Eltador.Cad.Materials;

namespace Eltador.Revit.Plugin.Export
{
    public class ParsedDecal
    {
        public ElementId Id { get; set; }

        public Material Material { get; set; }

        public DecalPosition Position { get; set; }
    }
}
