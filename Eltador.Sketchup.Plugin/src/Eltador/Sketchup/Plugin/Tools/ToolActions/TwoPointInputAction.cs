/*
 * Adapts a TwoPointInput helper to the ToolAction interface. Reset, mouse and key events are
 * passed straight through to it, and it reports chosen positions back through the subclass's
 * OnPositionSet. The helper's drawing and extents only take effect while the action is active.
 * Draw itself stays abstract for subclasses to implement.
 */
using Eltador.Sketchup.SketchupApi.Sketchup;
using GlmSharp;

namespace Eltador.Sketchup.Plugin.Tools.ToolActions;

public abstract class TwoPointInputAction : ToolAction
{
    private readonly TwoPointInput _twoPointInput;

    protected abstract void OnPositionSet(dvec3 position, bool finished);

    protected TwoPointInputAction(ISketchup sketchup, ISketchupFactory sketchupFactory)
    {
        // The subclass callback is handed to the helper here, so each position it produces ends up
        // in OnPositionSet.
        _twoPointInput = new TwoPointInput(sketchup, sketchupFactory, OnPositionSet);
    }
    
    public override void Reset(ViewMouseInteraction viewMouseInteraction)
    {
        _twoPointInput.Clear();
    }

    public override void OnMouseMove(ViewMouseInteraction viewMouseInteraction)
    {
        _twoPointInput.OnMouseMove(viewMouseInteraction);
    }

    public override void OnKeyDown(ViewKeyInteraction viewKeyInteraction)
    {
        _twoPointInput.OnKeyDown(viewKeyInteraction);
    }

    public override void OnKeyUp(ViewKeyInteraction viewKeyInteraction)
    {
        _twoPointInput.OnKeyUp(viewKeyInteraction);
    }

    public override void OnLeftButtonDown(ViewMouseInteraction viewMouseInteraction)
    {
        _twoPointInput.OnLeftButtonDown(viewMouseInteraction);
    }

    public override void OnLeftButtonUp(ViewMouseInteraction viewMouseInteraction)
    {
        _twoPointInput.OnLeftButtonUp(viewMouseInteraction);
    }
    
    /// <summary>
    /// Inactive actions draw nothing from the input helper and report empty extents below, so only
    /// the active action contributes to the view.
    /// </summary>
    public override void DrawBeforeGeometry(IView view)
    {
        if (IsActive)
        {
            _twoPointInput.Draw(view);
        }
    }

    public override BoundingBox GetExtents()
    {
        return IsActive ? _twoPointInput.GetExtents() : BoundingBox.Empty;
    }
}
