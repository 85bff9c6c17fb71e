// Stand-in for the Revit API (Autodesk.Revit.UI), the host program's own library: only the types and members
// the Eltador Revit plug-in calls, holding plain state so the plug-in can run without Revit.
namespace Autodesk.Revit.UI
{
    public class RibbonPanel
    {
    }

    public class RibbonItem
    {
    }

    public class RibbonItemData
    {
    }

    public class ButtonData : RibbonItemData
    {
    }

    public class PushButtonData : ButtonData
    {
    }

    public class SplitButtonData : ButtonData
    {
    }

    public class ComboBoxData : RibbonItemData
    {
    }

    public class ComboBoxMemberData : ButtonData
    {
    }

    public class RibbonButton : RibbonItem
    {
    }

    public class PushButton : RibbonButton
    {
    }

    public class SplitButton : PushButton
    {
    }

    public class ComboBox : RibbonItem
    {
    }

    public class ComboBoxMember : RibbonButton
    {
    }

    public class ContextualHelp
    {
    }

    public enum ContextualHelpType
    {
        None,
        Url,
        ChmFile,
        ContextId
    }
}
