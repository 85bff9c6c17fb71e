// Stand-in for RhinoCommon's Rhino.Input (RhinoGet, GetResult) and Rhino.Input.Custom.GetPoint: the user's
// picks come from queues that the host (the example or a test) fills; an empty queue is the user cancelling.
using System;
using System.Collections.Generic;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Geometry;

namespace Rhino.Input
{
    public enum GetResult { NoResult = 0, Cancel = 1, Nothing = 2, Option = 3, Number = 4, Color = 5, Undo = 6, Miss = 7, Point = 8, Object = 12 }

    public static class RhinoGet
    {
        /// <summary>Objects the user will pick, in order.</summary>
        public static Queue<Guid> PendingObjectPicks { get; } = new();

        public static Result GetOneObject(string prompt, bool acceptNothing, ObjectType filter, out ObjRef rhObject)
        {
            RhinoApp.SetCommandPrompt(prompt);
            rhObject = null;
            if (PendingObjectPicks.Count == 0) return Result.Cancel;
            var obj = RhinoDoc.ActiveDoc?.Objects.FindId(PendingObjectPicks.Dequeue());
            if (obj == null) return Result.Nothing;
            // A surface filter accepts breps and surfaces (a brep face is picked as its surface).
            if (filter != ObjectType.AnyObject && (obj.ObjectType & filter) == 0 && !(filter.HasFlag(ObjectType.Surface) && obj.ObjectType == ObjectType.Brep))
                return Result.Nothing;
            rhObject = new ObjRef(obj);
            return Result.Success;
        }
    }
}

namespace Rhino.Input.Custom
{
    public class GetPoint
    {
        /// <summary>Points the user will pick, in order.</summary>
        public static Queue<Point3d> PendingPoints { get; } = new();

        private Point3d _point;

        public bool Constrain(Surface surface, bool allowPickingPointOffObject) => surface != null;

        public GetResult Get(bool onMouseUp)
        {
            if (PendingPoints.Count == 0) return GetResult.Cancel;
            _point = PendingPoints.Dequeue();
            return GetResult.Point;
        }

        public Point3d Point() => _point;
    }
}
