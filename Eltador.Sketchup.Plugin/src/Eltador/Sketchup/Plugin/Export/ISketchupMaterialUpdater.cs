/*
 * Applies the values of a Material to a given SketchUp API material.
 */
using Eltador.Cad.Materials;
using Eltador.Sketchup.SketchupApi.Sketchup;

namespace Eltador.Sketchup.Plugin.Export;

public interface ISketchupMaterialUpdater
{
    void UpdateMaterial(IMaterial material, Material data);
}
