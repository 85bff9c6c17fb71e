// Stand-in for the Revit API (Autodesk.Revit.UI.Events), the host program's own library: the UI event arguments,
// only the members the Eltador Revit plug-in calls, holding plain state so the plug-in can run without Revit.
using Autodesk.Revit.DB;

namespace Autodesk.Revit.UI.Events
{
    public class IdlingEventArgs : Autodesk.Revit.DB.Events.RevitAPIEventArgs
    {
        /// <summary>Whether a handler asked to be called again at once rather than after the host's idle delay.</summary>
        public bool IsRaiseWithoutDelay { get; private set; }

        public void SetRaiseWithoutDelay() => IsRaiseWithoutDelay = true;
    }

    public class ViewActivatedEventArgs : Autodesk.Revit.DB.Events.RevitAPIEventArgs
    {
        public ViewActivatedEventArgs(Document document, View previousActiveView, View currentActiveView)
        {
            Document = document; PreviousActiveView = previousActiveView; CurrentActiveView = currentActiveView;
        }

        public Document Document { get; }
        public View PreviousActiveView { get; }
        public View CurrentActiveView { get; }
    }

    public class ViewActivatingEventArgs : Autodesk.Revit.DB.Events.RevitAPIEventArgs
    {
        public ViewActivatingEventArgs(Document document, View currentActiveView, View newActiveView)
        {
            Document = document; CurrentActiveView = currentActiveView; NewActiveView = newActiveView;
        }

        public Document Document { get; }
        public View CurrentActiveView { get; }
        public View NewActiveView { get; }
    }

    public class ComboBoxDropDownOpenedEventArgs : Autodesk.Revit.DB.Events.RevitAPIEventArgs
    {
    }
}
