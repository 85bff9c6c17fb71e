/*
 * Base class for interactive handles that a tool forwards input and drawing to. IsActive is set
 * from outside and only affects how subclasses draw. Subclasses report edits through DataChanged
 * and completion through Finished, and must say whether the cursor is near them and how to draw
 * themselves. Every other hook defaults to doing nothing, and GetExtents returns an empty box.
 */
using System;
using Eltador.Sketchup.SketchupApi.Sketchup;

namespace Eltador.Sketchup.Plugin.Tools.ToolActions;

public abstract class ToolAction
{
    public event EventHandler DataChanged;
    public event EventHandler Finished;

    public abstract bool IsActionApplicable(ViewMouseInteraction viewMouseInteraction);

    public abstract void Draw(IView view);

    public bool IsActive { get; set; }

    public virtual void Reset(ViewMouseInteraction viewMouseInteraction)
    {
    }

    public virtual void OnKeyDown(ViewKeyInteraction viewKeyInteraction)
    {
    }

    public virtual void OnKeyUp(ViewKeyInteraction viewKeyInteraction)
    {
    }

    public virtual void OnLeftButtonDown(ViewMouseInteraction viewMouseInteraction)
    {
    }

    public virtual void OnLeftButtonUp(ViewMouseInteraction viewMouseInteraction)
    {
    }

    public virtual void OnMouseMove(ViewMouseInteraction viewMouseInteraction)
    {
    }

    public virtual void DrawBeforeGeometry(IView view)
    {
    }

    public virtual BoundingBox GetExtents()
    {
        return BoundingBox.Empty;
    }

    /// <summary>
    /// The null-conditional invoke makes raising the events harmless when no one has subscribed.
    /// </summary>
    protected virtual void OnDataChanged()
    {
        DataChanged?.Invoke(this, EventArgs.Empty);
    }

    protected virtual void OnFinished()
    {
        Finished?.Invoke(this, EventArgs.Empty);
    }
}
