/*
 * Wraps a Ruby view object behind IView, and each public member calls one or more Ruby methods on
 * the wrapped value through rb_funcallv. Points go out through Point3D.ToRuby and come back
 * through Point3D.ToDvec. Colors go through Color.ToRuby, and observers through
 * ViewObserver.GetRubyValue. The batch drawing methods build their Ruby point arrays inside
 * WithoutGc, which holds off Ruby's garbage collector until the draw call returns.
 */
using System;
using GlmSharp;
using Eltador.Ruby;
using Api = Eltador.Ruby.RubyApi;
using Eltador.Sketchup.SketchupApi.RubyImpl.Geom;
using Eltador.Sketchup.SketchupApi.Sketchup;

namespace Eltador.Sketchup.SketchupApi.RubyImpl.Sketchup
{

  // ReSharper disable once InconsistentNaming
  internal class View : RubyInstance, IView
  {

    #region Nested Types
    /// <summary>
    /// Primitive mode numbers passed as the first argument of the view's draw and draw2d calls.
    /// </summary>
    private enum OpenGlConstants
    {
      GL_TRIANGLES      = 4,
      GL_TRIANGLE_STRIP = 6,
      GL_LINE_STRIP     = 3,
    }
    #endregion

    #region Constructor
    public View(RubyValue value) : base(value)
    {
    }
    #endregion

    #region Public Member
    /// <inheritdoc cref="IView.Camera" />
    public ICamera Camera
    {
      get => new Camera(Api.rb_funcallv(Api.Do, base.Value, ( RubyId ) "camera"));
      // The value must implement IRubyInstance or the cast throws InvalidCastException; its
      // underlying Ruby camera is what gets assigned.
      set => Api.rb_funcallv(Api.Do, base.Value, ( RubyId ) "camera=", (( IRubyInstance ) value).Value);
    }
    #endregion

    #region Public Methods
    /// <inheritdoc cref="IView.AddObserver(IViewObserver)" />
    public void AddObserver(IViewObserver observer)
    {
      Api.rb_funcallv(Api.Do, base.Value, ( RubyId ) "add_observer", ViewObserver.GetRubyValue(observer));
    }

    /// <inheritdoc cref="IView.RemoveObserver(IViewObserver)" />
    public void RemoveObserver(IViewObserver observer)
    {
      // Removal uses the same GetRubyValue lookup as AddObserver to obtain the Ruby object for
      // this observer.
      Api.rb_funcallv(Api.Do, base.Value, ( RubyId ) "remove_observer", ViewObserver.GetRubyValue(observer));
    }

    /// <inheritdoc cref="IView.Invalidate" />
    public void Invalidate()
    {
      Api.rb_funcallv(Api.Do, base.Value, ( RubyId ) "invalidate");
    }

    /// <inheritdoc cref="IView.SetToolTip" />
    public void SetToolTip(string toolTip)
    {
      Api.rb_funcallv(Api.Do, base.Value, ( RubyId ) "tooltip=", ( RubyValue ) toolTip);
    }

    /// <inheritdoc cref="IView.SetDrawingColor" />
    public void SetDrawingColor(gvec4 <byte> color)
    {
      Api.rb_funcallv(Api.Do, base.Value, ( RubyId ) "drawing_color=", Color.ToRuby(color));
    }

    /// <inheritdoc cref="IView.SetLineStipple" />
    public void SetLineStipple(LineStipplePattern pattern)
    {
      // GetPattern maps the enum to a stipple string first, so an unmapped member throws
      // ArgumentException before Ruby is called.
      Api.rb_funcallv(Api.Do, base.Value, ( RubyId ) "line_stipple=", ( RubyValue ) GetPattern(pattern));
    }

    /// <inheritdoc cref="IView.SetLineWidth" />
    public void SetLineWidth(int width)
    {
      Api.rb_funcallv(Api.Do, base.Value, ( RubyId ) "line_width=", ( RubyValue ) width);
    }

    /// <inheritdoc cref="IView.DrawPoints" />
    public void DrawPoints(dvec3 point, int sizeInPixel, PointStyle style, gvec4 <byte> color)
    {
      // The style enum is sent as its integer value.
      Api.rb_funcallv(Api.Do, base.Value, ( RubyId ) "draw_points", Point3D.ToRuby(point),
        ( RubyValue ) sizeInPixel, ( RubyValue ) ( int ) style, Color.ToRuby(color));
    }

    /// <inheritdoc cref="IView.DrawLine" />
    public void DrawLine(dvec3 point1, dvec3 point2)
    {
      Api.rb_funcallv(Api.Do, base.Value, ( RubyId ) "draw_lines", Point3D.ToRuby(point1), Point3D.ToRuby(point2));
    }

    /// <inheritdoc cref="IView.DrawTriangleFan" />
    public void DrawTriangleFan(dvec3[] points)
    {
      WithoutGc(() => {
      var rubyPoints = Array.ConvertAll(points, Point3D.ToRuby);

      Api.rb_funcallv(Api.Do, base.Value, ( RubyId ) "draw", ( RubyValue ) (int ) OpenGlConstants.GL_TRIANGLE_STRIP,
        Api.Do.rb_ary_new_from_values(rubyPoints.Length, rubyPoints));
      });
    }

    /// <inheritdoc cref="IView.DrawTriangles" />
    public void DrawTriangles(dvec3[] points)
    {
      // This check runs before any Ruby object is made: 6 points pass as two triangles, 7 points
      // throw, and an empty array passes.
      if (points.Length % 3 != 0)
      {
        throw new ArgumentException("3n points required", nameof(points));
      }

      WithoutGc(() => {
      var rubyPoints = Array.ConvertAll(points, Point3D.ToRuby);

      Api.rb_funcallv(Api.Do, base.Value, ( RubyId ) "draw", ( RubyValue ) (int ) OpenGlConstants.GL_TRIANGLES, Api.Do.rb_ary_new_from_values(rubyPoints.Length, rubyPoints));
      });
    }

    /// <inheritdoc cref="IView.DrawPolyline" />
    public void DrawPolyline(params dvec3[] points)
    {
      WithoutGc(() => {
      var rubyPoints = Array.ConvertAll(points, Point3D.ToRuby);

      Api.rb_funcallv(Api.Do, base.Value, ( RubyId ) "draw", ( RubyValue ) (int ) OpenGlConstants.GL_LINE_STRIP,
        Api.Do.rb_ary_new_from_values(rubyPoints.Length, rubyPoints));
      });
    }

    /// <inheritdoc cref="IView.DrawTriangles2D" />
    public void DrawTriangles2D(params dvec2[] points)
    {
      WithoutGc(() => {
      // Each 2D point is widened to a dvec3 built from its x and y before conversion.
      var rubyPoints = Array.ConvertAll(points, x => Point3D.ToRuby(new dvec3(x.xy)));

      Api.rb_funcallv(Api.Do, base.Value, ( RubyId ) "draw2d", ( RubyValue ) (int ) OpenGlConstants.GL_TRIANGLES,
        Api.Do.rb_ary_new_from_values(rubyPoints.Length, rubyPoints));
      });
    }

    /// <inheritdoc cref="IView.ScreenCoords" />
    public dvec2 ScreenCoords(dvec3 point)
    {
      var result = Api.rb_funcallv(Api.Do, base.Value, ( RubyId ) "screen_coords", Point3D.ToRuby(point));

      // The Ruby result is read through to_a like any point, and the third coordinate is dropped.
      return Point3D.ToDvec(result).xy;
    }

    /// <inheritdoc cref="IView.PickRay(int,int)" />
    public Tuple<dvec3, dvec3> PickRay(int x, int y)
    {
      var result = ( RubyValue[] ) Api.rb_funcallv(Api.Do, base.Value, ( RubyId ) "pickray", ( RubyValue ) x, ( RubyValue ) y);

      // Both elements of the returned pair go through ToDvec, so each needs only a to_a with three
      // numbers.
      return new Tuple<dvec3, dvec3>(Point3D.ToDvec(result[0]), Point3D.ToDvec(result[1]));
    }

    /// <inheritdoc cref="IView.PickInstance(int,int)" />
    public IComponentInstance PickInstance(int x, int y)
    {
      // A pick helper is fetched, asked to pick at the screen position, then asked for its best
      // pick, and that result is wrapped by Entity.Create.
      var pickHelper = Api.rb_funcallv(Api.Do, base.Value, ( RubyId ) "pick_helper");
      Api.rb_funcallv(Api.Do, pickHelper, ( RubyId ) "do_pick", ( RubyValue ) x, ( RubyValue ) y);

      // The as cast yields null when the picked entity is not a component instance.
      return Entity.Create(Api.rb_funcallv(Api.Do, pickHelper, ( RubyId ) "best_picked")) as IComponentInstance;
    }

    /// <inheritdoc cref="IView.LockInference"  />
    public void LockInference(IInputPoint inputPoint = null, IInputPoint inputPoint2 = null)
    {
      // The Ruby call gets zero, one or two input points depending on which are non-null.
      // inputPoint2 is ignored when inputPoint is null, and each given point must implement
      // IRubyInstance.
      if (inputPoint == null)
      {
        Api.rb_funcallv(Api.Do, base.Value, ( RubyId ) "lock_inference");
      }
      else if (inputPoint2 == null)
      {
        Api.rb_funcallv(Api.Do, base.Value, ( RubyId ) "lock_inference", (( IRubyInstance ) inputPoint).Value);
      }
      else
      {
        Api.rb_funcallv(Api.Do, base.Value, ( RubyId ) "lock_inference", (( IRubyInstance ) inputPoint).Value,
          (( IRubyInstance ) inputPoint2).Value);
      }
    }

    public void SetColorFromLine(dvec3 point1, dvec3 point2)
    {
      Api.rb_funcallv(Api.Do, base.Value, ( RubyId ) "set_color_from_line", Point3D.ToRuby(point1), Point3D.ToRuby(point2));
    }

    /// <summary>
    /// The Ruby result is cast to int, and both sizes are read afresh from Ruby on every access.
    /// </summary>
    public int ViewportWidth => ( int ) Api.rb_funcallv(Api.Do, base.Value, ( RubyId ) "vpwidth");

    public int ViewportHeight => ( int ) Api.rb_funcallv(Api.Do, base.Value, ( RubyId ) "vpheight");
    #endregion

    #region Private Methods
    /// <summary>
    /// Ruby's GC marks the values on the stack, not those held in a .NET array: it is held off while the
    /// points are made and handed to draw, and runs again afterwards unless it was off before.
    /// </summary>
    private static void WithoutGc(Action draw)
    {
      var gc = Api.Do.rb_const_get(Api.Object, ( RubyId ) "GC");
      // GC.disable returns true when collection was already off, so a caller that had disabled it
      // keeps it off after this method returns.
      bool wasDisabled = Api.rb_funcallv(Api.Do, gc, ( RubyId ) "disable");
      try
      {
        // If draw throws, the finally block still restores the collector.
        draw();
      }
      finally
      {
        if (!wasDisabled)
        {
          Api.rb_funcallv(Api.Do, gc, ( RubyId ) "enable");
        }
      }
    }

    private static string GetPattern(LineStipplePattern pattern)
    {
      // Several members share one string: Dot, Dotted and SketchUpDotsPattern all give ".", and
      // Dash, Short and ShortRampingDashes all give "-". A member not listed throws
      // ArgumentException.
      switch (pattern)
      {
        case LineStipplePattern.Solid:
          return "";
        case LineStipplePattern.Dot:
        case LineStipplePattern.Dotted:
        case LineStipplePattern.SketchUpDotsPattern:
          return ".";
        case LineStipplePattern.Tiny:
          return "_";
        case LineStipplePattern.Dash:
        case LineStipplePattern.Short:
        case LineStipplePattern.ShortRampingDashes:
          return "-";
        case LineStipplePattern.DashDotDash:
          return "-.-";
        default:
          throw new ArgumentException();
      }
    }
    #endregion

  }

}
