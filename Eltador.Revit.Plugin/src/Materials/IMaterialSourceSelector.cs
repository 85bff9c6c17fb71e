/*
 * Contract that turns a Revit material into a WorldGraphMaterial, optionally guided by a material
 * node or by a given appearance material, or into an editor material.
 */
using Autodesk.Revit.DB;
using Eltador.Cad.ExportedWorld;
using Eltador.Cad.Materials;

namespace Eltador.Revit.Plugin.Materials
{
    public interface IMaterialSourceSelector
    {
        WorldGraphMaterial GetMaterialForWorld(Autodesk.Revit.DB.Material material, MaterialNode node = null);
        WorldGraphMaterial GetMaterialForWorld(Autodesk.Revit.DB.Material material, Eltador.Cad.Materials.Material appearance);
        Eltador.Cad.Materials.Material GetMaterialForEditor(Autodesk.Revit.DB.Material material);
    }
}
