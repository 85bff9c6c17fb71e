using System.Threading.Tasks;

using Eltador.Cad.Materials;
using Eltador.FileFormats.ExchangeableMaterials;
using Eltador.Materials.Listing;

namespace Eltador.Materials.ExchangeableImport
{
    public interface IMaterialImporter
    {
        /// <summary> Imports an existing material </summary>
        /// <param name="name"> The material name </param>
        /// <param name="material"> The material to be set </param>
        Task<MaterialEntryId> ImportMaterialAsync(string name, ExchangeableMaterial material);

        /// <summary>
        /// Sanitizes the material name and makes it unique
        /// </summary>
        /// <param name="name"> the desired material name </param>
        /// <returns>the validated and unique material name</returns>
        Task<string> SanitizeNameAsync(string name);

        /// <summary>
        /// Validates if the material name is valid 
        /// </summary>
        /// <param name="name"> The desired material name </param>
        /// <returns> The material name validation result</returns>
        Task<MaterialNameValidationResult> ValidateMaterialNameAsync(string name);
    }
}
