/*
 * Applies a new CAD material to a Revit material, given the previous one, refreshes its graphics,
 * or sets default values.
 */
using Autodesk.Revit.DB;

namespace Eltador.Revit.Plugin.Materials.MaterialEditor
{
   public interface IMaterialUpdater
   {
      bool Update(Material revitMaterial, Eltador.Cad.Materials.Material newMaterial, Eltador.Cad.Materials.Material previousMaterial);
      void UpdateGraphics(Material revitMaterial, Eltador.Cad.Materials.Material newMaterial);
      void SetDefaultValues(Material revitMaterial);
   }
}
