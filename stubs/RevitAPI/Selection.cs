// Stand-in for the Revit API (Autodesk.Revit.UI.Selection), the host program's own library: the selected element
// ids, and the user's picks as a queue the host example fills beforehand (an empty queue is the user pressing
// Escape: OperationCanceledException); only the members the Eltador Revit plug-in calls.
using Autodesk.Revit.DB;

namespace Autodesk.Revit.UI.Selection
{
    public enum ObjectType
    {
        Nothing,
        Element,
        PointOnElement,
        Edge,
        Face,
        LinkedElement,
        Subelement
    }

    public class Selection
    {
        private List<ElementId> _selected = new List<ElementId>();

        /// <summary>The objects the user will pick, in order (the host example's part).</summary>
        public Queue<Reference> PendingObjectPicks { get; } = new Queue<Reference>();

        /// <summary>The points the user will pick, in order (the host example's part).</summary>
        public Queue<XYZ> PendingPointPicks { get; } = new Queue<XYZ>();

        public ICollection<ElementId> GetElementIds() => _selected.ToList();

        public void SetElementIds(ICollection<ElementId> elementIds) => _selected = elementIds.ToList();

        public Reference PickObject(ObjectType objectType, string statusPrompt) =>
            PendingObjectPicks.Count > 0 ? PendingObjectPicks.Dequeue() : throw new Exceptions.OperationCanceledException("The user cancelled the pick.");

        public XYZ PickPoint(string statusPrompt) =>
            PendingPointPicks.Count > 0 ? PendingPointPicks.Dequeue() : throw new Exceptions.OperationCanceledException("The user cancelled the pick.");
    }
}
