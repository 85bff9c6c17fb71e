/*
 * A two-click point placement helper. The first click fixes a start point, and the second click
 * reports the end point. _cursorPosCachePosition holds the start and snaps to the cursor while
 * Idle. _cursorPosCacheOrigin tracks the live cursor while Placing. The arrow keys can lock the
 * end point to one axis of the start. Each update reaches the owner through PositionCallback with
 * finished false; the second click passes true. Only Reset returns the helper to Idle.
 */
using System.Windows.Forms;
using GlmSharp;

namespace LightEditing
{
  public class PointPlacementTool
  {
    private enum ToolState
    {
      Idle = 0,
      Placing = 1
    }


    /// <summary>
    /// finished is true only for the click that ends placement.
    /// </summary>
    public delegate void PositionCallback (dvec3 position, bool finished);
    

    private enum AxisConstraint
    {
      None = 0,
      ConstrainX = 1,
      ConstrainY = 2,
      ConstrainZ = 3
    }


    private readonly Handle _cursorPosCachePosition;
    private readonly Handle _cursorPosCacheOrigin;
    private readonly ToolHost _host;
    private readonly PositionCallback _moveCallback;
    private ToolState _toolState;
    private AxisConstraint _axisConstraint;

    /// <summary>
    /// When set, idle mouse moves pass _cursorPosCacheOrigin, seeded by Reset, as the inference
    /// handle.
    /// </summary>
    private bool _lockPosition;


    public PointPlacementTool (ToolHost host, ExportTarget cursorPositionFactory, PositionCallback moveCallback)
    {
      _host = host;
      _moveCallback = moveCallback;
      _cursorPosCachePosition = cursorPositionFactory.Create();
      _cursorPosCacheOrigin = cursorPositionFactory.Create();
    }


    /// <summary>
    /// Adds the constrained point, the start and the raw cursor, so every line Draw makes lies
    /// inside; the bounds stay empty while Idle.
    /// </summary>
    public BoundsBuilder CreateLine()
    {
      BoundsBuilder bounds = new BoundsBuilder();
      if (_toolState == ToolState.Placing)
      {
        bounds.Add((vec3)GetSketchupCursorPosition());
        bounds.Add((vec3)_cursorPosCachePosition.Position);
        bounds.Add((vec3)_cursorPosCacheOrigin.Position);
      }
      return bounds;
    }


    public void Draw (Canvas canvas)
    {
      if (_cursorPosCachePosition.Valid)
      {
        _cursorPosCachePosition.Draw(canvas);
      }

      if (_toolState == ToolState.Placing)
      {
        dvec3 position = GetSketchupCursorPosition();
        canvas.SetColorFromLine(_cursorPosCachePosition.Position, position);
        canvas.SetLineStipple(DrawStyle.LongDash);
        // A thicker line shows that an axis lock is active.
        canvas.SetLineWidth(_axisConstraint == AxisConstraint.None ? 1 : 3);
        canvas.DrawLine(_cursorPosCachePosition.Position, position);

        if (_cursorPosCacheOrigin.Valid)
        {
          _cursorPosCacheOrigin.Draw(canvas);
        }

        // With an axis lock, the constrained point differs from the raw cursor, and a dotted line
        // joins them. Example: start (0,0,0), cursor (5,2,1), X lock gives (5,0,0), with a dotted
        // line to (5,2,1).
        if (_cursorPosCacheOrigin.Position != position)
        {
          canvas.SetColor(ColorFactory.CreateOpaque(0, 0, 0));
          canvas.SetLineStipple(DrawStyle.Dotted);
          canvas.DrawLine(position, _cursorPosCacheOrigin.Position);
        }

        // Shows the start-to-constrained distance; in the example above that is 5, formatted by
        // the host.
        _host.SetMeasurement(StringTable.GetString2(5905), _host.FormatLength((_cursorPosCachePosition.Position - position).Length));
      }
    }


    /// <summary>
    /// Clears the start handle and any axis lock, and returns to Idle. A given position seeds the
    /// origin handle and turns on inference from it; null turns that off.
    /// </summary>
    public void Reset (vec3? position = null)
    {
      _cursorPosCachePosition.Reset();
      if (position.HasValue)
      {
        _lockPosition = true;
        _cursorPosCacheOrigin.SetPosition((dvec3)position.Value);
      }
      else
      {
        _lockPosition = false;
      }
      _toolState = ToolState.Idle;
      _axisConstraint = AxisConstraint.None;
    }


    public void OnKeyDown (KeyPressInfo info)
    {
      // Axis locks exist only while Placing.
      if (_toolState != ToolState.Placing) return;

      // Left locks Y, Right locks X, Up locks Z. Pressing the same key again clears the lock, and
      // another key switches to its axis. Other keys return before the callback and the redraw.
      switch (info.Key)
      {
        case Keys.Left:
          _axisConstraint = _axisConstraint == AxisConstraint.ConstrainY ? AxisConstraint.None : AxisConstraint.ConstrainY;
          break;
        case Keys.Right:
          _axisConstraint = _axisConstraint == AxisConstraint.ConstrainX ? AxisConstraint.None : AxisConstraint.ConstrainX;
          break;
        case Keys.Up:
          _axisConstraint = _axisConstraint == AxisConstraint.ConstrainZ ? AxisConstraint.None : AxisConstraint.ConstrainZ;
          break;
        default:
          return;
      }
      // The owner gets the newly constrained point at once, without waiting for a mouse move.
      _moveCallback.Invoke(GetSketchupCursorPosition(), false);
      info.View.Invalidate();
    }

    public void OnKeyUp (KeyPressInfo info)
    {
    }


    public void OnMouseMove (PointerState info)
    {
      if (_toolState == ToolState.Idle)
      {
        _cursorPosCachePosition.HandleMouseMove(info.View, info.X, info.Y, _lockPosition ? _cursorPosCacheOrigin : null);
        _moveCallback.Invoke(_cursorPosCachePosition.Position, false);
        info.View.ShowPositionIndicatorInfo(_cursorPosCachePosition.Tooltip);
      }
      else if (_toolState == ToolState.Placing)
      {
        dvec3 position = CalculateAxisConstrainedMovePosition(info);
        _moveCallback.Invoke(position, false);
        info.View.ShowPositionIndicatorInfo(_cursorPosCacheOrigin.Tooltip);
      }
      info.View.Invalidate();
    }


    public void OnMouseDown (PointerState info)
    {
      // The first click fixes the start and clears the live handle. It then runs the move logic so
      // the owner gets a Placing position right away.
      if (_toolState == ToolState.Idle)
      {
        _toolState = ToolState.Placing;
        _cursorPosCacheOrigin.Reset();
        OnMouseMove(info);
        return;
      }

      // A later click reports the final point but stays in Placing until Reset.
      if (_toolState == ToolState.Placing)
      {
        dvec3 position = CalculateAxisConstrainedMovePosition(info);
        _host.SetMeasurement("", "");
        _moveCallback.Invoke(position, true);
      }
    }


    private dvec3 CalculateAxisConstrainedMovePosition(PointerState info)
    {
      // The start handle is offered for inference only when no axis is locked.
      Handle inference = _axisConstraint == AxisConstraint.None ? _cursorPosCachePosition : null;
      _cursorPosCacheOrigin.HandleMouseMove(info.View, info.X, info.Y, inference);
      return GetSketchupCursorPosition();
    }


    /// <summary>
    /// Copies only the locked axis from the live cursor and keeps the other two from the start;
    /// with no lock, it returns the live cursor.
    /// </summary>
    private dvec3 GetSketchupCursorPosition()
    {
      dvec3 originPosition = _cursorPosCachePosition.Position;
      dvec3 mousePosition = _cursorPosCacheOrigin.Position;
      switch (_axisConstraint)
      {
        case AxisConstraint.ConstrainX:
          return new dvec3(mousePosition.x, originPosition.y, originPosition.z);
        case AxisConstraint.ConstrainY:
          return new dvec3(originPosition.x, mousePosition.y, originPosition.z);
        case AxisConstraint.ConstrainZ:
          return new dvec3(originPosition.x, originPosition.y, mousePosition.z);
        default:
          return mousePosition;
      }
    }
  }
}
