/*
 * Implements IMaterialImporter where material import is not offered: importing, sanitizing and
 * validating names each throw NotSupportedException instead of returning a task, so a caller sees
 * the exception at the call itself rather than when awaiting.
 */
namespace Eltador.ContentTooling.Common.Bootstrapping
{
    using Eltador.Cad.Materials;
    using Eltador.FileFormats.ExchangeableMaterials;
    using Eltador.Materials.ExchangeableImport;
    using Eltador.Materials.Listing;
    using System;
    using System.Threading.Tasks;

    public class DummyMaterialImporter : IMaterialImporter
    {
        public Task<MaterialEntryId> ImportMaterialAsync(string name, ExchangeableMaterial material)
        {
            throw new NotSupportedException();
        }

        public Task<string> SanitizeNameAsync(string name)
        {
            throw new NotSupportedException();
        }

        public Task<MaterialNameValidationResult> ValidateMaterialNameAsync(string name)
        {
            throw new NotSupportedException();
        }
    }
}
