/*
 * Moves a single point through the two-point input inherited from the base class. Every position
 * it reports is written through the setter and raises DataChanged; Finished is raised only when
 * the input says it is done. A null point makes the action inapplicable and hides its handle.
 */
using System;
using Eltador.Sketchup.SketchupApi.Sketchup;
using GlmSharp;

namespace Eltador.Sketchup.Plugin.Tools.ToolActions;

public class MovePointAction : TwoPointInputAction
{
    private readonly Func<dvec3?> _getPoint;
    private readonly Action<dvec3> _setPoint;

    public MovePointAction(ISketchup sketchup, ISketchupFactory sketchupFactory, Func<dvec3?> getPoint, Action<dvec3> setPoint)
        : base(sketchup, sketchupFactory)
    {
        _getPoint = getPoint;
        _setPoint = setPoint;
    }

    /// <summary>
    /// Called back by the base class's TwoPointInput. The point is stored and DataChanged is raised
    /// on every update, while Finished is raised only on the final one.
    /// </summary>
    protected override void OnPositionSet(dvec3 position, bool finished)
    {
        _setPoint(position);
        OnDataChanged();
        if (finished)
        {
            OnFinished();
        }
    }

    public override bool IsActionApplicable(ViewMouseInteraction viewMouseInteraction)
    {
        var point = _getPoint();
        return point is not null && ToolUtils.IsNearPoint(viewMouseInteraction, point.Value);
    }

    public override void Draw(IView view)
    {
        var point = _getPoint();
        if (point is not null)
        {
            var pointColor = IsActive ? ToolUtils.ActiveHandleColor : ToolUtils.InactiveHandleColor;
            view.DrawPoints(point.Value, 10, PointStyle.OpenSquare, pointColor);
        }
    }
}
