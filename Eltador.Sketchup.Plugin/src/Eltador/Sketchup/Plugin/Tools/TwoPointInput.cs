/*
 * Picks a point pair in two stages. A first click fixes the start, and the second stage tracks an
 * end point that toggle keys can lock to a single axis relative to the start. Every pick is passed
 * to the callback, with finished set only on the confirming second click. In the second stage it
 * draws a dotted line from the start to the constrained end, a solid black line to the raw pick
 * when the two differ, and the distance in the value box. Clear returns to the first stage and can
 * seed an inference point for the first pick.
 */
namespace Eltador.Sketchup.Plugin.Tools
{
    #region


    using GlmSharp;

    using Eltador.Sketchup.Plugin.Tools.ToolActions;
    using Eltador.Sketchup.SketchupApi.Sketchup;

    #endregion

    public class TwoPointInput
    {
        /// <summary>
        /// finished is false for live updates and true only when the second click confirms the
        /// point.
        /// </summary>
        public delegate void PositionSetDelegate(dvec3 position, bool finished);
        private readonly IInputPoint _inputPoint;

        private readonly IInputPoint _inputPoint2;

        private readonly ISketchup _sketchup;

        private readonly PositionSetDelegate _positionSetCallback;

        private Mode _mode;

        /// <summary>
        /// Red, Green and Blue keep only the X, Y or Z coordinate of the second pick and take the
        /// rest from the start point.
        /// </summary>
        private Inference _inference;

        /// <summary>
        /// Set when Clear received an inference point; the first pick then infers from
        /// _inputPoint2.
        /// </summary>
        private bool _loop;

        #region Enums

        private enum Inference
        {
            None   = 0,
            Red    = 1,
            Green  = 2,
            Blue   = 3
        }

        private enum Mode
        {
            Point1,
            Point2
        }

        #endregion

        #region Construction

        public TwoPointInput(ISketchup sketchup, ISketchupFactory sketchupFactory, PositionSetDelegate positionSetCallback)
        {
            _sketchup = sketchup;
            _positionSetCallback = positionSetCallback;
            _inputPoint = sketchupFactory.CreateInputPoint();
            _inputPoint2 = sketchupFactory.CreateInputPoint();
        }

        #endregion

        #region Methods
        
        /// <summary>
        /// Stays empty during the first stage.
        /// </summary>
        public BoundingBox GetExtents()
        {
            BoundingBox extents = BoundingBox.Empty;
            if (_mode == Mode.Point2)
            {
                extents += GetPickedPoint();
                extents += _inputPoint.Position;
                extents += _inputPoint2.Position;
            }
            return extents;
        }

        public void Draw(IView view)
        {
            if (_inputPoint.NeedsDisplay)
            {
                _inputPoint.Draw(view);
            }

            if (_mode == Mode.Point2)
            {
                dvec3 endPoint = GetPickedPoint();
                view.SetColorFromLine(_inputPoint.Position, endPoint);
                view.SetLineStipple(LineStipplePattern.Dotted);
                // The line is drawn thicker while an axis lock is on.
                view.SetLineWidth(_inference == Inference.None ? 1 : 3);
                view.DrawLine(_inputPoint.Position, endPoint);

                if (_inputPoint2.NeedsDisplay)
                {
                    _inputPoint2.Draw(view);
                }

                // With an axis lock, the raw pick usually differs from the constrained point, and
                // this line joins them.
                if (_inputPoint2.Position != endPoint)
                {
                    view.SetDrawingColor(new gvec4<byte>(0, 0, 0, 255));
                    view.SetLineStipple(LineStipplePattern.Solid);
                    view.DrawLine(endPoint, _inputPoint2.Position);
                }
                // The distance shown is from the start to the constrained end, not to the raw
                // pick.
                _sketchup.SetVcbText(Localization.SketchUp.Objects_Place_Distance_Name, _sketchup.FormatLength((_inputPoint.Position - endPoint).Length));
            }
        }

        public void Clear(dvec3? inferencePoint = null)
        {
            _inputPoint.Clear();
            if (inferencePoint.HasValue)
            {
                // _inputPoint2 holds the seed only as an inference source for the first pick; it
                // is cleared when the second stage begins.
                _loop = true;  
                _inputPoint2.Initialize(inferencePoint.Value);
            }
            else
            { 
                _loop = false;
            }
            _mode = Mode.Point1;
            _inference = Inference.None;
        }

        public void OnKeyDown(ViewKeyInteraction viewKeyInteraction)
        {
            if (_mode == Mode.Point2)
            {
                switch (viewKeyInteraction.Key)
                {
                    case Keys.ToggleRed:
                        // Pressing the same axis key again removes the lock.
                        _inference = _inference == Inference.Red ? Inference.None : Inference.Red;
                        break;
                    case Keys.ToggleGreen:
                        _inference = _inference == Inference.Green ? Inference.None : Inference.Green;
                        break;
                    case Keys.ToggleBlue:
                        _inference = _inference == Inference.Blue ? Inference.None : Inference.Blue;
                        break;
                    // Other keys return without a callback or redraw.
                    default:
                        return;
                }

                // The constrained point is reported at once, without waiting for the mouse to
                // move.
                _positionSetCallback(GetPickedPoint(),false);
                viewKeyInteraction.View.Invalidate();
            }
        }

        public void OnKeyUp(ViewKeyInteraction viewKeyInteraction)
        {
            
        }

        public void OnMouseMove(ViewMouseInteraction viewMouseInteraction)
        {
            if (_mode == Mode.Point1)
            {
                _inputPoint.Pick(viewMouseInteraction.View,
                                 viewMouseInteraction.X,
                                 viewMouseInteraction.Y,
                                 _loop ? _inputPoint2 : null);
                _positionSetCallback(_inputPoint.Position,false);
                viewMouseInteraction.View.SetToolTip(_inputPoint.ToolTip);
            }
            else if (_mode == Mode.Point2)
            {
                dvec3 point2 = PickPoint2(viewMouseInteraction);
                _positionSetCallback(point2,false);
                viewMouseInteraction.View.SetToolTip(_inputPoint2.ToolTip);
            }
            viewMouseInteraction.View.Invalidate();
        }

        public void OnLeftButtonDown(ViewMouseInteraction viewMouseInteraction)
        {
            if (_mode == Mode.Point1)
            {
                // After the mode switch, OnMouseMove runs its second-stage branch right away, so
                // the callback gets an end point at the same cursor position.
                _mode = Mode.Point2;
                _inputPoint2.Clear();
                OnMouseMove(viewMouseInteraction);
            }
            else if (_mode == Mode.Point2)
            {
                dvec3 point2 = PickPoint2(viewMouseInteraction);
                // The mode stays Point2, so further clicks report finished points again until
                // Clear is called.
                _sketchup.SetVcbText("","");
                _positionSetCallback(point2,true);
            }
        }

        public void OnLeftButtonUp(ViewMouseInteraction viewMouseInteraction)
        {
            
        }

        #endregion

        #region Privates

        private dvec3 PickPoint2(ViewMouseInteraction viewMouseInteraction)
        {
            // Snapping to the start point is used only while no axis lock is on.
            IInputPoint inferencePoint = _inference == Inference.None ? _inputPoint : null;
            _inputPoint2.Pick(viewMouseInteraction.View, viewMouseInteraction.X, viewMouseInteraction.Y, inferencePoint);
            return GetPickedPoint();
        }

        #endregion

        #region Calculation

        /// <summary>
        /// Example: start (1,2,3), raw pick (7,8,9) and Red lock give (7,2,3).
        /// </summary>
        private dvec3 GetPickedPoint()
        {
            dvec3 start = _inputPoint.Position, end = _inputPoint2.Position;
            switch (_inference)
            {
                case Inference.Red:
                    return new dvec3(end.x, start.y, start.z);
                case Inference.Green:
                    return new dvec3(start.x, end.y, start.z);
                case Inference.Blue:
                    return new dvec3(start.x, start.y, end.z);
                default:
                    return end;
            }
        }

        #endregion
    }
}
