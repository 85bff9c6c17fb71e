// Stand-in for the Revit API (Autodesk.Revit.UI), the host program's own library: only the types and members
// the Eltador Revit plug-in calls, holding plain state so the plug-in can run without Revit.
namespace Autodesk.Revit.UI
{
    public enum Result
    {
        Succeeded=0,
        Failed=-1,
        Cancelled=1
    }

    public interface IExternalApplication
    {
    }

    public interface IExternalCommand
    {
    }

    public interface IExternalCommandAvailability
    {
    }

    public interface IExternalEventHandler
    {
    }

    public class ExternalEvent
    {
    }

    public enum ExternalEventRequest
    {
        Accepted,
        Pending,
        Denied,
        TimedOut
    }

    public class ExternalCommandData
    {
    }

    public class UIApplication
    {
    }

    public class UIControlledApplication
    {
    }

    public class UIDocument
    {
    }

    public class UIView
    {
    }

    public class TaskDialog
    {
    }

    public class RevitCommandId
    {
    }

    public enum PostableCommand
    {
        None
    }

    public enum UITheme
    {
        Light,
        Dark
    }

    public class UIThemeManager
    {
    }
}
