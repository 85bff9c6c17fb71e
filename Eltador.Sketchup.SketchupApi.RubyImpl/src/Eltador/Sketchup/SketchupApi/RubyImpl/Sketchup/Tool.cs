/*
 * Exposes .NET ITool objects to Ruby as instances of Eltador::Tool. The static constructor
 * registers an allocator and one Ruby method per tool event. Each method turns self back into the
 * ITool through Allocator, wraps any view argument in a new View, converts numbers to .NET types,
 * forwards the call and returns nil. The exception is getExtents, which returns a
 * Geom::BoundingBox. GetRubyValue gives the Ruby object to hand over for a given tool.
 */
using System;
using Eltador.Ruby;
using GlmSharp;
using Api = Eltador.Ruby.RubyApi;
using Eltador.Sketchup.SketchupApi.RubyImpl.Geom;
using Eltador.Sketchup.SketchupApi.Sketchup;

namespace Eltador.Sketchup.SketchupApi.RubyImpl.Sketchup
{
  /// <summary>
  /// Bridges ITool implementations to a Ruby class named Tool under the Eltador module, so the
  /// host application can call the tool's event methods on a Ruby object that wraps the .NET
  /// instance.
  /// </summary>
  public static class Tool
  {

    #region Variables
    /// <summary>
    /// Field initializers run before the static constructor body, so the class exists when its
    /// methods are registered; the Eltador constant must already be defined in Ruby at that point.
    /// </summary>
    private static readonly RubyValue ThisClass = Api.Do.rb_define_class_under(
      Api.Do.rb_const_get(Api.Object, ( RubyId ) "Eltador"), "Tool", Api.Object);

    private static readonly RubyValue BboxClass = Api.Do.rb_const_get(
      Api.Do.rb_const_get(Api.Object, ( RubyId ) "Geom"), ( RubyId ) "BoundingBox");
    #endregion

    #region Constructor
    static Tool()
    {
      // Objects created from Ruby with Tool.new are allocated through Allocator<ITool>.Allocate.
      Api.rb_define_alloc_func_safe(Api.Do, ThisClass, Allocator<ITool>.Allocate);
      Api.rb_define_method(Api.Do, ThisClass, "activate", Activate);
      Api.rb_define_method(Api.Do, ThisClass, "deactivate", Deactivate);
      Api.rb_define_method(Api.Do, ThisClass, "suspend", Suspend);
      Api.rb_define_method(Api.Do, ThisClass, "resume", Resume);
      Api.rb_define_method(Api.Do, ThisClass, "getExtents", GetExtents);
      Api.rb_define_method(Api.Do, ThisClass, "draw", Draw);
      Api.rb_define_method(Api.Do, ThisClass, "onCancel", OnCancel);
      // The four handlers from here on take a variable argument list that is read by index.
      Api.rb_define_method(Api.Do, ThisClass, "onLButtonDown", OnLButtonDown);
      Api.rb_define_method(Api.Do, ThisClass, "onKeyDown", OnKeyDown);
      Api.rb_define_method(Api.Do, ThisClass, "onKeyUp", OnKeyUp);
      Api.rb_define_method(Api.Do, ThisClass, "onMouseMove", OnMouseMove);
    }
    #endregion

    #region Public Methods
    public static RubyValue GetRubyValue(ITool tool)
    {
      return Allocator<ITool>.Get(tool, ThisClass);
    }
    #endregion

    #region Private Methods
    private static RubyValue Activate(RubyValue self)
    {
      Allocator<ITool>.Get(self).Activate();

      return RubyValue.Nil;
    }

    private static RubyValue Deactivate(RubyValue self, RubyValue view)
    {
      Allocator<ITool>.Get(self).Deactivate(new View(view));

      return RubyValue.Nil;
    }

    private static RubyValue Suspend(RubyValue self, RubyValue view)
    {
      Allocator<ITool>.Get(self).Suspend(new View(view));

      return RubyValue.Nil;
    }

    private static RubyValue Resume(RubyValue self, RubyValue view)
    {
      Allocator<ITool>.Get(self).Resume(new View(view));

      return RubyValue.Nil;
    }

    /// <summary>
    /// A fresh empty bounding box is built on every call. When the tool returns null it comes back
    /// empty; otherwise both tuple points are added, so corners (0,0,0) and (1,2,3) give a box
    /// spanning exactly those two points.
    /// </summary>
    private static RubyValue GetExtents(RubyValue self)
    {
      var tool   = Allocator<ITool>.Get(self);
      var bounds = Api.rb_funcallv(Api.Do, BboxClass, ( RubyId ) "new");
      var values = tool.GetExtents();

      if (values != null)
      {
        Api.rb_funcallv(Api.Do, bounds, ( RubyId ) "add", Point3D.ToRuby(values.Item1));
        Api.rb_funcallv(Api.Do, bounds, ( RubyId ) "add", Point3D.ToRuby(values.Item2));
      }

      return bounds;
    }

    private static RubyValue Draw(RubyValue self, RubyValue view)
    {
      Allocator<ITool>.Get(self).Draw(new View(view));

      return RubyValue.Nil;
    }

    private static RubyValue OnCancel(RubyValue self, RubyValue reason, RubyValue view)
    {
      // The Ruby reason arrives as an integer and is mapped to CancelReason by its numeric value.
      Allocator<ITool>.Get(self).OnCancel(( CancelReason ) ( int ) reason, new View(view));

      return RubyValue.Nil;
    }

    /// <summary>
    /// numberofparameters is not consulted: parameters[0] to [2] are converted to int and
    /// parameters[3] is wrapped as the View, so at least four arguments must be passed.
    /// </summary>
    private static RubyValue OnLButtonDown(int numberofparameters, RubyValue[] parameters, RubyValue self)
    {
      var tool = Allocator<ITool>.Get(self);

      // Only this handler catches anything, and only an InvalidOperationException from the tool,
      // which makes the Ruby call return nil; any other exception, here or in the other handlers,
      // propagates.
      try
      {
        tool.OnLeftButtonDown(( int ) parameters[0], ( int ) parameters[1], ( int ) parameters[2], new View(parameters[3]));
      }
      catch (InvalidOperationException)
      {
      }

      return RubyValue.Nil;
    }

    private static RubyValue OnKeyDown(int numberofparameters, RubyValue[] parameters, RubyValue self)
    {
      // The first argument becomes a Keys value by its integer code, and the rest follow the same
      // layout as onLButtonDown.
      Allocator<ITool>.Get(self).OnKeyDown(( Keys ) ( int ) parameters[0], ( int ) parameters[1], ( int ) parameters[2], new View(parameters[3]));

      return RubyValue.Nil;
    }

    private static RubyValue OnKeyUp(int numberofparameters, RubyValue[] parameters, RubyValue self)
    {
      Allocator<ITool>.Get(self).OnKeyUp(( Keys ) ( int ) parameters[0], ( int ) parameters[1], ( int ) parameters[2], new View(parameters[3]));

      return RubyValue.Nil;
    }

    private static RubyValue OnMouseMove(int numberofparameters, RubyValue[] parameters, RubyValue self)
    {
      Allocator<ITool>.Get(self).OnMouseMove(( int ) parameters[0], ( int ) parameters[1], ( int ) parameters[2], new View(parameters[3]));

      return RubyValue.Nil;
    }
    #endregion

  }

}
