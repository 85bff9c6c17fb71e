namespace Eltador.Rhino.Plugin.Commands;

using System.Threading.Tasks;
using Materials;
using global::Rhino;
using global::Rhino.Commands;
using global::Rhino.DocObjects;
using global::Rhino.Input;

public class EltadorOpenMaterialEditorCommand : EltadorCommonCommand
{
    private readonly RhinoMaterials _materials;

    public EltadorOpenMaterialEditorCommand(RhinoMaterials materials)
    {
        _materials = materials;
    }

    /// <summary>
    /// The editor opens on the material of the object the user picks; picking nothing opens it empty.
    /// </summary>
    protected override Task RunCoreAsync(RhinoDoc doc, RunMode mode)
    {
        RhinoGet.GetOneObject("Select the object whose material to edit", true, ObjectType.AnyObject, out ObjRef picked);
        return _materials.RequestOpenMaterialEditorAsync(picked?.Object());
    }

    public override string EnglishName => nameof(EltadorOpenMaterialEditorCommand);
}
