/*
 * Combines two CAD materials and writes the result back through the ref argument.
 */
using Eltador.Cad.Materials;

namespace Eltador.Revit.Plugin.Export
{
   public interface IMaterialCombiner
   {
      void CombineMaterials(ref Material eltadorMaterial, Material revitMaterial);
   }
}
