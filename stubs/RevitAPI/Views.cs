// Stand-in for the Revit API (Autodesk.Revit.DB), the host program's own library: only the types and members
// the Eltador Revit plug-in calls, holding plain state so the plug-in can run without Revit.
namespace Autodesk.Revit.DB
{
    public class View : Element
    {
    }

    public class View3D : View
    {
    }

    public class ImageView : View
    {
    }

    public class ViewSchedule : View
    {
    }

    public class ViewOrientation3D
    {
    }

    public class OverrideGraphicSettings
    {
    }

    public enum ViewType
    {
        ThreeD
    }

    public enum ViewFamily
    {
        ThreeDimensional
    }

    public class ImageTypeOptions
    {
    }

    public enum ImageTypeSource
    {
        Import
    }

    public class CameraInfo
    {
    }
}
