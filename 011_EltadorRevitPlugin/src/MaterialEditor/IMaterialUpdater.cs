using Autodesk.Revit.DB;

namespace Eltador.Revit.Plugin.MaterialEditor
{
    /// <summary>
    /// Provides a method that allows to make
    /// necessary changes in addition to saving the material
    /// </summary>
    public interface IMaterialUpdater
    {
        /// <summary>
        /// Updates material in project's parameter, requests nondestructive update
        /// </summary>
        /// <param name="revitMaterial">Material, to which properties are saved</param>
        /// <param name="newMaterial">New material, which is being saved</param>
        /// <param name="previousMaterial">Material, whihch is currently in the project</param>
        /// <returns>True if update was successful, otherwise false</returns>
        bool Update(Material revitMaterial, Cad.Materials.Material newMaterial, Cad.Materials.Material previousMaterial);

        /// <summary>
        /// Updates bitmaps and assets according to the provided material
        /// </summary>
        /// <param name="revitMaterial">Material, to which properties are saved</param>
        /// <param name="newMaterial">New material, which is being saved</param>
        void UpdateGraphics(Material revitMaterial, Cad.Materials.Material newMaterial);

        /// <summary>
        /// Sets default values to the material
        /// </summary>
        /// <param name="revitMaterial">Material, to which properties are saved</param>
        void SetDefaultValues(Material revitMaterial);
    }
}
