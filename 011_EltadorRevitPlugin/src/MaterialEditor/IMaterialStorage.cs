using Autodesk.Revit.DB;

namespace Eltador.Revit.Plugin.MaterialEditor
{
    /// <summary>
    /// Provides methods for reading and writing materials
    /// serialized in project parameter of Revit materials.
    /// </summary>
    public interface IMaterialStorage
    {
        /// <summary>
        /// Reads VisualMaterial from Revit material's project parameter
        /// </summary>
        /// <param name="material">Reference to the Revit material</param>
        /// <returns>Empty material, if property does not exists in project parameter, otherwise read material</returns>
        MaterialWithPrecedence Read(Material material);

        /// <summary>
        /// Writes VisualMaterial to Revit material's project parameter
        /// </summary>
        /// <param name="material">Reference to the Revit material</param>
        /// <param name="materialWithPrecedence">Eltador material with precedence field</param>
        void Write(Material material, MaterialWithPrecedence materialWithPrecedence);
    }
}
