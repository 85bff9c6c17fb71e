// Stand-in for the Revit API (Autodesk.Revit.DB), the host program's own library: only the types and members
// the Eltador Revit plug-in calls, holding plain state so the plug-in can run without Revit.
namespace Autodesk.Revit.DB
{
    public interface IExportContext
    {
    }

    public class CustomExporter
    {
    }

    public enum RenderNodeAction
    {
        Proceed,
        Skip
    }

    public class RenderNode
    {
    }

    public class ViewNode : RenderNode
    {
    }

    public class InstanceNode : RenderNode
    {
    }

    public class LinkNode : RenderNode
    {
    }

    public class FaceNode : RenderNode
    {
    }

    public class LightNode : RenderNode
    {
    }

    public class RPCNode : RenderNode
    {
    }

    public class MaterialNode : RenderNode
    {
    }

    public class PolymeshTopology
    {
    }

    public enum DistributionOfNormals
    {
        AtEachPoint,
        OnEachFacet,
        OnePerFace
    }
}
