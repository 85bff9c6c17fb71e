/*
 * Contract that builds a RevitMaterial from a Revit Material and an ICadDocument.
 */
using Autodesk.Revit.DB;
using Eltador.Cad.Documents;
using Eltador.Revit.Plugin.Materials.MaterialEditor;

namespace Eltador.Revit.Plugin.DependencyInjection
{
    public interface IRevitMaterialFactory
    {
        RevitMaterial CreateMaterial(Material material, ICadDocument document);
    }
}
