/*
 * Holds a CAD material together with a boolean precedence flag. Both are set once in the
 * constructor and exposed read-only.
 */
namespace Eltador.Revit.Plugin.Materials.MaterialEditor
{
    public class MaterialWithPrecedence
    {
        public MaterialWithPrecedence(Cad.Materials.Material material, bool hasPrecedence)
        {
            Material = material;
            HasPrecedence = hasPrecedence;
        }
        public Cad.Materials.Material Material { get; }
        public bool HasPrecedence { get; }
    }
}
