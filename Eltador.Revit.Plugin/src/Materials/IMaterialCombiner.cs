using Eltador.Cad.Materials;

namespace Eltador.Revit.Plugin.Materials
{
    /// <summary>
    /// Merges a Revit material into a Eltador material.
    /// </summary>
    public interface IMaterialCombiner
    {
        /// <summary>
        /// The first material is passed by ref and may be replaced.
        /// </summary>
        void CombineMaterials(ref Material eltadorMaterial, Material revitMaterial);
    }
}
