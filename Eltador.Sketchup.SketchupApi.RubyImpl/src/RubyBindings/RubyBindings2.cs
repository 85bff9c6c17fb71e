/*
 * Exposes a native ViewHandle to the Ruby interpreter as a tool class. The static constructor runs
 * once, before WrapObject or any adapter is used. It defines ToolClass, registers an allocator for
 * wrapped handles, and binds each Ruby method name to a private static adapter. Each adapter
 * unwraps self, converts Ruby integers and view values to native types, forwards the call to the
 * handle and returns nil. GetExtents is the exception: it returns a bounds object.
 */
using System;
using System.Text;
using System.Runtime.CompilerServices;
using mrb_float = System.Double;
using mrb_bool = System.Boolean;
using mrb_int = System.Int64;
using mrb_sym = System.UInt32;

namespace RubyBindings
{
	public static class RubyBindings2
	{
		/// <summary>
		/// Ruby class created under a module that is looked up as a constant of Object, with Object
		/// as its superclass; wrapped ViewHandle objects are exposed to Ruby as instances of it.
		/// </summary>
		private static readonly RubyValue ToolClass;
		/// <summary>
		/// Class looked up two constant levels deep from Object; GetExtents creates its return
		/// value from this class.
		/// </summary>
		private static readonly RubyValue BoundsClass;
		static RubyBindings2()
		{
			var curModule = RubyApi.Interpreter.rb_const_get(RubyApi.Object, StringTable.GetString(529));
			var curSup = RubyApi.Object;
			// ToolClass must be defined here, before the allocator and methods below, because
			// every later registration takes it as its target.
			ToolClass = RubyApi.Interpreter.rb_define_class_under(curModule, StringTable.GetString(6538), curSup);
			BoundsClass = RubyApi.Interpreter.rb_const_get(RubyApi.Interpreter.rb_const_get(RubyApi.Object, StringTable.GetString(6547)), StringTable.GetString(6556));
			// Registers an allocator so Ruby can create ToolClass instances that hold a
			// ViewHandle.
			RubyApi.CreateNativeFunc(RubyApi.Interpreter, ToolClass, RubyWrapper<ViewHandle>.Allocate);
			RubyApi.DefineMethod(RubyApi.Interpreter, ToolClass, StringTable.GetString(6579), Activate);
			RubyApi.DefineMethod(RubyApi.Interpreter, ToolClass, StringTable.GetString(6596), Deactivate);
			RubyApi.DefineMethod(RubyApi.Interpreter, ToolClass, StringTable.GetString(6617), GetExtents);
			RubyApi.DefineMethod(RubyApi.Interpreter, ToolClass, StringTable.GetString(3286), Draw);
			RubyApi.DefineMethod(RubyApi.Interpreter, ToolClass, StringTable.GetString(6638), OnCancel);
			RubyApi.DefineMethod(RubyApi.Interpreter, ToolClass, StringTable.GetString(6655), OnMouseDown);
			RubyApi.DefineMethod(RubyApi.Interpreter, ToolClass, StringTable.GetString(6682), OnKeyDown);
			RubyApi.DefineMethod(RubyApi.Interpreter, ToolClass, StringTable.GetString(6701), OnKeyUp);
			RubyApi.DefineMethod(RubyApi.Interpreter, ToolClass, StringTable.GetString(6716), OnMouseMove);
		}
		/// <summary>
		/// Returns the Ruby value for a native tool, tied to ToolClass so that Ruby calls on it
		/// reach the adapters bound in the static constructor.
		/// </summary>
		public static RubyValue WrapObject(ViewHandle tool)
		{
			return RubyWrapper<ViewHandle>.Unwrap(tool, ToolClass);
		}
		private static RubyValue Activate(RubyValue self)
		{
			RubyWrapper<ViewHandle>.Unwrap(self).Activate();
			return RubyValue.Nil;
		}
		private static RubyValue Deactivate(RubyValue self, RubyValue view)
		{
			// The Ruby view argument is wrapped in a new RubyVectorObject on every call. Draw,
			// OnCancel and the input handlers do the same.
			RubyWrapper<ViewHandle>.Unwrap(self).Deactivate(new RubyVectorObject(view));
			return RubyValue.Nil;
		}
		private static RubyValue GetExtents(RubyValue self)
		{
			var receiver = RubyWrapper<ViewHandle>.Unwrap(self);
			// The bounds object is created before the extents are read. If the handle returns
			// null, Ruby still gets this empty bounds object, not nil.
			var curIntern = RubyApi.CallMethod(RubyApi.Interpreter, BoundsClass, StringTable.GetString(245));
			System.Tuple<GlmSharp.vec3, GlmSharp.vec3> results = receiver.GetExtents();
			if (results != null)
			{
				// Each of the two corners is converted from a single-precision vector and passed
				// to the same method on the bounds object, one call per corner.
				RubyApi.CallMethod(RubyApi.Interpreter, curIntern, StringTable.GetString(2623), VectorConverter.ToRubyVector(results.Item1));
				RubyApi.CallMethod(RubyApi.Interpreter, curIntern, StringTable.GetString(2623), VectorConverter.ToRubyVector(results.Item2));
			}
			return curIntern;
		}
		private static RubyValue Draw(RubyValue self, RubyValue view)
		{
			RubyWrapper<ViewHandle>.Unwrap(self).Draw(new RubyVectorObject(view));
			return RubyValue.Nil;
		}
		private static RubyValue OnCancel(RubyValue self, RubyValue reason, RubyValue view)
		{
			// The Ruby integer is narrowed to int without overflow checks, so only its low 32 bits
			// reach the enum. For example, 4294967297 (2^32 + 1) becomes 1.
			RubyWrapper<ViewHandle>.Unwrap(self).OnCancel(unchecked((CancelReason)(int)(mrb_int)reason), new RubyVectorObject(view));
			return RubyValue.Nil;
		}
		/// <summary>
		/// Takes a variable argument list and reads args[0] through args[3]. The first three are
		/// integers narrowed to int, and the fourth is a view wrapped as a RubyVectorObject.
		/// </summary>
		private static RubyValue OnMouseDown(int argc, RubyValue[] args, RubyValue self)
		{
			var receiver = RubyWrapper<ViewHandle>.Unwrap(self);
			// An InvalidOperationException from the handler is swallowed, so the Ruby caller still
			// gets nil. Other exceptions propagate, and the other adapters catch nothing.
			try
			{
				receiver.OnMouseDown(unchecked((int)(mrb_int)args[0]), unchecked((int)(mrb_int)args[1]), unchecked((int)(mrb_int)args[2]), new RubyVectorObject(args[3]));
			}
			catch (System.InvalidOperationException)
			{}
			return RubyValue.Nil;
		}
		private static RubyValue OnKeyDown(int argc, RubyValue[] args, RubyValue self)
		{
			// The first argument becomes a Windows Forms Keys value through the same unchecked
			// narrowing. The remaining arguments follow the OnMouseDown layout.
			RubyWrapper<ViewHandle>.Unwrap(self).OnKeyDown(unchecked((System.Windows.Forms.Keys)(int)(mrb_int)args[0]), unchecked((int)(mrb_int)args[1]), unchecked((int)(mrb_int)args[2]), new RubyVectorObject(args[3]));
			return RubyValue.Nil;
		}
		private static RubyValue OnKeyUp(int argc, RubyValue[] args, RubyValue self)
		{
			RubyWrapper<ViewHandle>.Unwrap(self).OnKeyUp(unchecked((System.Windows.Forms.Keys)(int)(mrb_int)args[0]), unchecked((int)(mrb_int)args[1]), unchecked((int)(mrb_int)args[2]), new RubyVectorObject(args[3]));
			return RubyValue.Nil;
		}
		private static RubyValue OnMouseMove(int argc, RubyValue[] args, RubyValue self)
		{
			// Uses the same four-argument layout as OnMouseDown, but has no exception handling.
			RubyWrapper<ViewHandle>.Unwrap(self).OnMouseMove(unchecked((int)(mrb_int)args[0]), unchecked((int)(mrb_int)args[1]), unchecked((int)(mrb_int)args[2]), new RubyVectorObject(args[3]));
			return RubyValue.Nil;
		}
	}
}
