/*
 * Picks the material data for a Revit material: a world-graph material, optionally from a render
 * node or an appearance, or an editor material.
 */
using Autodesk.Revit.DB;
using Eltador.Cad.ExportedWorld;

namespace Eltador.Revit.Plugin.Export
{
   public interface IMaterialSourceSelector
   {
      WorldGraphMaterial GetMaterialForWorld(Material material, MaterialNode node = null);
      WorldGraphMaterial GetMaterialForWorld(Material material, Eltador.Cad.Materials.Material appearance);
      Eltador.Cad.Materials.Material GetMaterialForEditor(Material material);
   }
}
