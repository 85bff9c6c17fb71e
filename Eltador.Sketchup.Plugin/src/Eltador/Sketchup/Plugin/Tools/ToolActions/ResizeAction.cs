/*
 * Resizes an object along one local axis with two handles at the ends, each half the size away
 * from the center. Reset records which handle the cursor is near. Each mouse move then keeps the
 * opposite handle fixed, measures from it to the mouse along the axis, clamps that length to the
 * min–max range, and returns a new transformation and size through the setter. A left click
 * applies one last move and raises Finished.
 */
using System;
using Eltador.Sketchup.SketchupApi.Sketchup;
using GlmSharp;

namespace Eltador.Sketchup.Plugin.Tools.ToolActions;

public class ResizeAction : ToolAction
{
    private readonly Func<dmat4> _getTransformation;
    private readonly Func<double> _getSize;
    private readonly dvec3 _direction;
    private readonly double _minSize;
    private readonly double _maxSize;
    private readonly Action<dmat4, double> _setTransformationAndSize;

    /// <summary>
    /// Holds the handle grabbed at Reset: 1, -1, or 0 when the cursor was near neither. It decides
    /// both the drag direction and which handle is highlighted.
    /// </summary>
    private int _directionSign;

    public ResizeAction(Func<dmat4> transformation, Func<double> size, dvec3 axis, double min, double max,
        Action<dmat4, double> setSize)
    {
        _getTransformation = transformation;
        _getSize = size;
        _direction = axis;
        _minSize = min;
        _maxSize = max;
        _setTransformationAndSize = setSize;
    }

    private dvec3 GetHandleLocation(int directionSign, double? size = null)
    {
        // The offset is computed in local space and then transformed, so size 2 places the handles
        // at plus and minus one unit along the axis before the transformation.
        return (_getTransformation() * new dvec4(directionSign * _direction * (size ?? _getSize()) / 2, 1d)).xyz;
    }

    public override bool IsActionApplicable(ViewMouseInteraction viewMouseInteraction)
    {
        return IsNearResizeHandle(viewMouseInteraction, out _);
    }

    public override void Reset(ViewMouseInteraction viewMouseInteraction)
    {
        IsNearResizeHandle(viewMouseInteraction, out _directionSign);
    }

    private bool IsNearResizeHandle(ViewMouseInteraction viewMouseInteraction, out int sign)
    {
        // The positive handle is checked first, so it wins when the cursor is near both.
        if (ToolUtils.IsNearPoint(viewMouseInteraction, GetHandleLocation(1)))
        {
            sign = 1;
            return true;
        }

        if (ToolUtils.IsNearPoint(viewMouseInteraction, GetHandleLocation(-1)))
        {
            sign = -1;
            return true;
        }

        sign = 0;
        return false;
    }

    public override void OnMouseMove(ViewMouseInteraction viewMouseInteraction)
    {
        var inputSize = _getSize();
        var oldTransformation = _getTransformation();
        var vectorToMouseInputPoint = CalculateVectorToMouseInputPoint(viewMouseInteraction);

        // The axis is transformed with w = 0, so it is turned into world space without
        // translation. Multiplying by the sign makes dragging outward from the fixed handle
        // positive.
        var lengthInput = _directionSign * dvec3.Dot(vectorToMouseInputPoint, (oldTransformation * new dvec4(_direction, 0D)).xyz);
        var lengthClamped = Math.Max(_minSize, Math.Min(_maxSize, lengthInput));

        // The center moves half the size change toward the dragged side, which keeps the opposite
        // handle in place. Size 2 dragged to 3 moves it 0.5. Any overshoot beyond the clamp is
        // added as well, so past the limits the whole object slides with the mouse. With max 4 and
        // input 6, the size becomes 4 and the move is 3.
        var newTransformation = oldTransformation * dmat4.Translate(_directionSign * ((lengthInput - lengthClamped) + ((lengthClamped - inputSize) / 2)) * _direction);

        _setTransformationAndSize(newTransformation, lengthClamped);

        OnDataChanged();
    }

    private dvec3 CalculateVectorToMouseInputPoint(ViewMouseInteraction viewMouseInteraction)
    {
        var ray = viewMouseInteraction.View.PickRay(viewMouseInteraction.X, viewMouseInteraction.Y);
        // The opposite handle is the fixed anchor. The target line runs from it toward the dragged
        // handle's position at unit size.
        var p1 = GetHandleLocation(-_directionSign);
        var p2 = ToolUtils.GetPerpendicularBasePoint(ray, p1, GetHandleLocation(_directionSign, 1d));
        return p2 - p1;
    }

    public override void OnLeftButtonDown(ViewMouseInteraction viewMouseInteraction)
    {
        OnMouseMove(viewMouseInteraction);
        OnFinished();
    }

    public override void Draw(IView view)
    {
        void DrawHandle(int sign)
        {
            var color = IsActive && _directionSign == sign ? ToolUtils.ActiveHandleColor : ToolUtils.InactiveHandleColor;
            view.DrawPoints(GetHandleLocation(sign), 10, PointStyle.OpenSquare, color);
        }

        DrawHandle(1);
        DrawHandle(-1);
    }
}
