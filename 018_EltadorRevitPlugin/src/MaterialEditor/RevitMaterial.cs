/*
 * Answers ICadMaterial for a Revit material, but every property getter and every method, including
 * the explicitly implemented ReadAsync, throws NotSupportedException, so no member returns data.
 */
using System;
using System.Threading.Tasks;
using Eltador.Cad.Documents;
using Eltador.Cad.Materials;

namespace Eltador.Revit.Plugin.MaterialEditor
{
    public class RevitMaterial : ICadMaterial
    {
        public ICadDocument Document => throw new NotSupportedException();
        public string Name => throw new NotSupportedException();
        public MaterialPreview Preview => throw new NotSupportedException();
        public Autodesk.Revit.DB.Material Material => throw new NotSupportedException();

        /// <summary>
        /// Because it is implemented explicitly, ReadAsync can only be called through an
        /// ICadMaterial reference.
        /// </summary>
        Task<Eltador.Cad.Materials.Material> ICadMaterial.ReadAsync()
        {
            throw new NotSupportedException();
        }
        public Task WriteAsync(Eltador.Cad.Materials.Material data)
        {
            throw new NotSupportedException();
        }

        public void VerifyAccess()
        {
            throw new NotSupportedException();
        }
    }
}
