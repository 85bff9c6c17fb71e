/*
 * Creates a named material in a Revit document and can give it a generic appearance.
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
