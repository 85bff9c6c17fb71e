/*
 * Command that calls RequestOpenMaterialLibraryAsync on the injected RhinoMaterials and returns
 * that task; the document and run mode are not used.
 */
namespace Eltador.Rhino.Plugin.Commands;

using System.Threading.Tasks;
using Materials;
using global::Rhino;
using global::Rhino.Commands;

public class EltadorOpenMaterialLibraryCommand : EltadorCommonCommand
{
    private readonly RhinoMaterials _materials;

    public EltadorOpenMaterialLibraryCommand(RhinoMaterials materials)
    {
        _materials = materials;
    }

    protected override Task RunCoreAsync(RhinoDoc doc, RunMode mode)
    {
        return _materials.RequestOpenMaterialLibraryAsync();
    }

    public override string EnglishName => "EltadorOpenMaterialLibraryCommand";
}
