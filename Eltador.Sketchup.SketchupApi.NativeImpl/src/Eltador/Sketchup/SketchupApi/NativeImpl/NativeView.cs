/*
 * Lets code written against IView read the camera of a model that was loaded without a window. The
 * Camera getter passes the stored model handle to a native camera read on each access. No other
 * state is kept, and the drawing, picking, tooltip and observer members have no backing.
 */
using System;
using static Eltador.Sketchup.SketchupApi.NativeImpl.NativeApi;
using Eltador.Sketchup.SketchupApi.Sketchup;
using GlmSharp;

namespace Eltador.Sketchup.SketchupApi.NativeImpl
{
    /// <summary>
    /// Only Camera is backed by the model; every other member throws NotImplementedException rather
    /// than NotSupportedException, so a handler for the latter will not catch them.
    /// </summary>
    public class NativeView : IView
    {
        /// <summary>
        /// This is the view's only state, and the Camera getter is the only member that reads it.
        /// </summary>
        private readonly SUModelRef _model;

        /// <summary>
        /// The view does not own the handle and never releases it.
        /// </summary>
        public NativeView(SUModelRef model)
        {
            _model = model;
        }

        /// <summary>
        /// Each read makes a new wrapper, so two reads are never the same object, even when the
        /// camera has not changed.
        /// </summary>
        public ICamera Camera
        {
            // Each get builds a new camera wrapper over the model's current camera.
            get => new NativeCamera(_model.GetCamera());
            // The setter never reaches the model, so the viewpoint cannot be changed through this
            // view.
            set => throw new NotImplementedException();
        }

        /// <summary>
        /// No viewport exists for a model loaded from a file.
        /// </summary>
        public int ViewportWidth => throw new NotImplementedException();
        public int ViewportHeight => throw new NotImplementedException();

        /// <summary>
        /// Registering an observer throws here, whereas NativeShadowInfo's observer methods do
        /// nothing; code that attaches observers to both must handle the difference.
        /// </summary>
        public void AddObserver(IViewObserver observer)
        {
            throw new NotImplementedException();
        }

        public void RemoveObserver(IViewObserver observer)
        {
            throw new NotImplementedException();
        }

        public void Invalidate()
        {
            throw new NotImplementedException();
        }

        public void SetToolTip(string toolTip)
        {
            throw new NotImplementedException();
        }

        public void SetDrawingColor(gvec4<byte> color)
        {
            throw new NotImplementedException();
        }

        public void SetLineStipple(LineStipplePattern pattern)
        {
            throw new NotImplementedException();
        }

        public void SetLineWidth(int width)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Each drawing call throws before it uses its arguments, so colour, stipple or width set
        /// earlier can never carry over.
        /// </summary>
        public void DrawPoints(dvec3 point, int sizeInPixel, PointStyle style, gvec4<byte> color)
        {
            throw new NotImplementedException();
        }

        public void DrawLine(dvec3 point1, dvec3 point2)
        {
            throw new NotImplementedException();
        }

        public void DrawTriangleFan(params dvec3[] points)
        {
            throw new NotImplementedException();
        }

        public void DrawTriangles(params dvec3[] points)
        {
            throw new NotImplementedException();
        }

        public void DrawPolyline(params dvec3[] points)
        {
            throw new NotImplementedException();
        }

        public void DrawTriangles2D(params dvec2[] points)
        {
            throw new NotImplementedException();
        }

        public dvec2 ScreenCoords(dvec3 point)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Picking starts from screen coordinates, and nothing here can map them because the
        /// viewport size is also unavailable.
        /// </summary>
        public System.Tuple<dvec3, dvec3> PickRay(int x, int y)
        {
            throw new NotImplementedException();
        }

        public IComponentInstance PickInstance(int x, int y)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Both input points default to null, and the call throws whatever is passed.
        /// </summary>
        public void LockInference(IInputPoint inputPoint = null, IInputPoint inputPoint2 = null)
        {
            throw new NotImplementedException();
        }

        public void SetColorFromLine(dvec3 point1, dvec3 point2)
        {
            throw new NotImplementedException();
        }
    }
}
