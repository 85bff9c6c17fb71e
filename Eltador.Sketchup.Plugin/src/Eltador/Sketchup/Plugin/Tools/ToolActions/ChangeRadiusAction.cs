/*
 * Provides a drag handle that edits a radius. The handle sits on a line through the center,
 * perpendicular to the axis, at the current radius. Hovering near it makes the action applicable.
 * Each mouse move projects the pick ray onto that line, and the distance from the center becomes
 * the new radius. A left click applies one last move and raises Finished.
 */
using System;
using Eltador.Sketchup.SketchupApi.Sketchup;
using GlmSharp;

namespace Eltador.Sketchup.Plugin.Tools.ToolActions;

public class ChangeRadiusAction : ToolAction
{
    private readonly Func<dvec3> _getAxis;
    private readonly Func<dvec3> _getCenter;
    private readonly Func<double> _getRadius;
    private readonly Action<double> _setRadius;

    public ChangeRadiusAction(Func<double> radius, Action<double> setRadius, Func<dvec3> center, Func<dvec3> axis)
    {
        _getRadius = radius;
        _setRadius = setRadius;
        _getCenter = center;
        _getAxis = axis;
    }

    private double Radius
    {
        get => _getRadius();
        set => _setRadius(value);
    }

    public override bool IsActionApplicable(ViewMouseInteraction viewMouseInteraction)
    {
        return ToolUtils.IsNearPoint(viewMouseInteraction, GetHandleLocation());
    }

    public override void Draw(IView view)
    {
        var color = IsActive ? ToolUtils.ActiveHandleColor : ToolUtils.InactiveHandleColor;
        view.DrawPoints(GetHandleLocation(), 10, PointStyle.OpenSquare, color);
    }

    /// <summary>
    /// Crossing the axis with any non-parallel vector gives a direction perpendicular to the axis.
    /// After normalization, a radius r puts the handle exactly r away from the center.
    /// </summary>
    private dvec3 GetHandleLocation(double? radius = null)
    {
        var axis = _getAxis();
        var orthogonal = Calculator.GetNonParallelVector(axis);
        var ortho = dvec3.Cross(axis, orthogonal).Normalized;
        return _getCenter() + ortho * (radius ?? Radius);
    }

    public override void OnMouseMove(ViewMouseInteraction viewMouseInteraction)
    {
        var ray = viewMouseInteraction.View.PickRay(viewMouseInteraction.X, viewMouseInteraction.Y);
        var center = _getCenter();

        // GetHandleLocation(1d) is a point one unit along the handle direction, so center and that
        // point define the line the ray is projected onto.
        var x = ToolUtils.GetPerpendicularBasePoint(ray, center, GetHandleLocation(1d));

        // A length is never negative, so dragging past the center onto the other side still gives
        // a positive radius.
        Radius = (x - center).Length;
        OnDataChanged();
    }

    public override void OnLeftButtonDown(ViewMouseInteraction viewMouseInteraction)
    {
        OnMouseMove(viewMouseInteraction);
        OnFinished();
    }
}
