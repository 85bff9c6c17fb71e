/*
 * Builds a RevitMaterial from a Revit material and its CAD document.
 */
using Autodesk.Revit.DB;
using Eltador.Cad.Documents;

namespace Eltador.Revit.Plugin.MaterialEditor
{
   public interface IRevitMaterialFactory
   {
      RevitMaterial CreateMaterial(Material material, ICadDocument document);
   }
}
