/*
 * Creates named Revit materials in a document and gives materials a generic appearance.
 */
using Autodesk.Revit.DB;

namespace Eltador.Revit.Plugin
{
   public interface INativeMaterialCreator
   {
      Material CreateMaterial(Document document, string name);
      void SetGenericAppearance(Material material);
   }
}
