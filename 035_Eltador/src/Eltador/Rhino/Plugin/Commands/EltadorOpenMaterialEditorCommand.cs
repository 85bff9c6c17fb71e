namespace Eltador.Rhino.Plugin.Commands;

using System.Threading.Tasks;
using Materials;
using global::Rhino;
using global::Rhino.Commands;

public class EltadorOpenMaterialEditorCommand : EltadorCommonCommand
{
    private readonly RhinoMaterials _materials;

    public EltadorOpenMaterialEditorCommand(RhinoMaterials materials)
    {
        _materials = materials;
    }

    /// <summary>
    /// The command just returns the material editor request task unchanged.
    /// </summary>
    protected override Task RunCoreAsync(RhinoDoc doc, RunMode mode)
    {
        return _materials.RequestOpenMaterialEditorAsync();
    }

    public override string EnglishName => nameof(EltadorOpenMaterialEditorCommand);
}
