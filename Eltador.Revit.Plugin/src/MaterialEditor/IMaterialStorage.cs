/*
 * Reads and writes the MaterialWithPrecedence data that is kept with a Revit material.
 */
using Autodesk.Revit.DB;

namespace Eltador.Revit.Plugin.Materials.MaterialEditor
{
   public interface IMaterialStorage
   {
      MaterialWithPrecedence Read(Material material);
      void Write(Material material, MaterialWithPrecedence materialWithPrecedence);
   }
}
