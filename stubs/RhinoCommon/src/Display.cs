// Stand-in for RhinoCommon's Rhino.Display (the document's view table, RhinoView, RhinoViewport): one
// perspective view whose viewport camera the host sets; each camera change bumps ChangeCounter.
using System;
using System.Collections;
using System.Collections.Generic;
using Rhino.Geometry;

namespace Rhino.Display
{
    public class RhinoViewport
    {
        private Point3d _cameraLocation = new(10, -10, 10);
        private Vector3d _cameraDirection = new(-1, 1, -1);

        public Guid Id { get; } = Guid.NewGuid();
        public string Name { get; set; } = "Perspective";
        public uint ChangeCounter { get; private set; } = 1;
        public Point3d CameraLocation => _cameraLocation;
        public Vector3d CameraDirection => _cameraDirection;
        public Vector3d CameraUp { get; private set; } = Vector3d.ZAxis;
        public bool IsPerspectiveProjection { get; set; } = true;
        public double Camera35mmLensLength { get; set; } = 50;

        public void SetCameraLocations(Point3d targetLocation, Point3d cameraLocation)
        {
            _cameraLocation = cameraLocation;
            _cameraDirection = targetLocation - cameraLocation;
            ChangeCounter++;
        }
    }

    public class RhinoView
    {
        public RhinoViewport ActiveViewport { get; } = new();
        public RhinoViewport MainViewport => ActiveViewport;
        /// <summary>
        /// Redraw does nothing in this stub, unlike RhinoCommon, where it redraws the view.
        /// </summary>
        public void Redraw() { }
    }

    public class ViewTable : IEnumerable<RhinoView>
    {
        private readonly List<RhinoView> _views = new() { new RhinoView() };

        public RhinoView ActiveView { get; set; }

        internal ViewTable() { ActiveView = _views[0]; }

        public void Redraw() { }

        public IEnumerator<RhinoView> GetEnumerator() => _views.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
