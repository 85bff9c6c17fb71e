/*
 * Implements ICadMaterial for Revit with every member, properties included, throwing
 * NotSupportedException, so any access fails at runtime.
 */
using System.Threading.Tasks;

namespace Eltador.Revit.Plugin.Materials.MaterialEditor;

public class RevitMaterial : Eltador.Cad.Materials.ICadMaterial
{
    public Eltador.Cad.Documents.ICadDocument Document => throw new System.NotSupportedException();

    public string Name => throw new System.NotSupportedException();

    public Eltador.Cad.Materials.MaterialPreview Preview => throw new System.NotSupportedException();

    public Autodesk.Revit.DB.Material Material => throw new System.NotSupportedException();

    /// <summary>
    /// This is an explicit interface implementation, so ReadAsync is reachable only through an
    /// ICadMaterial reference, and there it throws as well.
    /// </summary>
    Task<Eltador.Cad.Materials.Material> Eltador.Cad.Materials.ICadMaterial.ReadAsync(Eltador.Cad.Materials.TextureSourceOption textureSourceOption) => throw new System.NotSupportedException();
    public Task WriteAsync(Eltador.Cad.Materials.Material data) => throw new System.NotSupportedException();
    public void VerifyAccess() => throw new System.NotSupportedException();
}
