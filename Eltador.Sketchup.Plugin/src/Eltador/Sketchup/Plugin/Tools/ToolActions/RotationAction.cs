/*
 * Rotates an object by dragging horizontally from a handle. Reset records the start cursor and
 * angle. Each move sets the start angle plus the horizontal pixel distance times RadianPerPixel,
 * so the angle never accumulates drift between moves. Drawing adds a dotted line from the object's
 * origin to the handle, and while active a scroll icon at the last cursor position.
 */
using System;
using Eltador.Sketchup.SketchupApi.Sketchup;
using GlmSharp;

namespace Eltador.Sketchup.Plugin.Tools.ToolActions;

public class RotationAction : ToolAction
{
    public const int RotationHandleDefaultOffset = 15;
    /// <summary>
    /// For example, dragging 100 pixels to the left adds 0.75 radians, and dragging to the right
    /// subtracts.
    /// </summary>
    public const double RadianPerPixel = 0.0075;

    private readonly Func<dmat4> _getTransformation;
    private readonly Func<dvec3> _getHandlePosition;
    private readonly Func<double> _getAngle;
    private readonly Action<double> _setAngle;
    private readonly dvec2[] _scrollIconGeometry = ToolUtils.CreateEastWestScrollIcon();

    private double _startAngle;
    private ivec2 _startCursorPosition;
    private ivec2 _lastCursorPosition;

    public RotationAction(Func<dmat4> currentTransformation, Func<dvec3> getRotationAxis, Func<double> angle, Action<double> setAngle)
    {
        _getTransformation = currentTransformation;
        _getHandlePosition = getRotationAxis;
        _getAngle = angle;
        _setAngle = setAngle;
    }

    public override bool IsActionApplicable(ViewMouseInteraction viewMouseInteraction)
    {
        return ToolUtils.IsNearPoint(viewMouseInteraction, GetHandleLocation());
    }

    public override void Reset(ViewMouseInteraction viewMouseInteraction)
    {
        _lastCursorPosition = _startCursorPosition = new ivec2(viewMouseInteraction.X, viewMouseInteraction.Y);
        _startAngle = _getAngle();
    }

    public override void OnMouseMove(ViewMouseInteraction viewMouseInteraction)
    {
        _lastCursorPosition = new ivec2(viewMouseInteraction.X, viewMouseInteraction.Y);
        var angle = (_startCursorPosition.x - viewMouseInteraction.X) * RadianPerPixel;
        // The C# remainder keeps the sign, so the result stays within minus two pi to two pi
        // rather than being folded into zero to two pi.
        _setAngle((_startAngle + angle) % (Math.PI * 2));

        OnDataChanged();
    }

    public override void OnLeftButtonDown(ViewMouseInteraction viewMouseInteraction)
    {
        OnMouseMove(viewMouseInteraction);
        OnFinished();
    }

    public override void DrawBeforeGeometry(IView view)
    {
        view.SetLineStipple(LineStipplePattern.Dot);
        view.SetDrawingColor(ToolUtils.HighlightEdgeColor);
        // Column3 of the transformation is its translation, so the line starts at the object's
        // origin.
        view.DrawPolyline(new[] {_getTransformation().Column3.xyz, GetHandleLocation()});
    }

    public override void Draw(IView view)
    {
        view.SetLineStipple(LineStipplePattern.Short);
        var color = IsActive ? ToolUtils.ActiveHandleColor : ToolUtils.InactiveRotationHandleColor;
        view.DrawPoints(GetHandleLocation(), 10, PointStyle.OpenSquare, color);

        if (IsActive)
        {
            view.SetDrawingColor(ToolUtils.ActiveHandleColor);
            ToolUtils.DrawIcon(view, _scrollIconGeometry, _lastCursorPosition.x, _lastCursorPosition.y);
        }
    }

    private dvec3 GetHandleLocation()
    {
        var transformation = _getTransformation();
        var location = _getHandlePosition();
        // The handle position comes in local coordinates and is placed with w = 1 so the full
        // transformation, including translation, applies.
        return (transformation * new dvec4(location, 1d)).xyz;
    }
}
