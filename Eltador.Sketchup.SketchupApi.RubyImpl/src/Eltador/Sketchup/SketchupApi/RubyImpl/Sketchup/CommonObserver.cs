/*
 * Makes a .NET ICommonObserver usable from Ruby as an instance of Eltador::CommonObserver, a Ruby
 * subclass of Sketchup::AppObserver. The static constructor defines that class under the existing
 * Eltador module, registers an allocator and binds on_render_instances_updated. When Ruby calls
 * the method, the handler uses Allocator to find the .NET observer behind self, converts the
 * arguments and forwards the call.
 */
using System;
using Eltador.Ruby;
using Eltador.Sketchup.SketchupApi.Sketchup;

namespace Eltador.Sketchup.SketchupApi.RubyImpl.Sketchup
{
	static class CommonObserver
	{
		static readonly RubyValue ThisClass;

		static CommonObserver()
		{
			RubyValue extensionModule = RubyApi.Do.rb_const_get(RubyApi.Object, "Eltador");
			RubyValue sketchupApi = RubyApi.Do.rb_const_get(RubyApi.Object, "Sketchup");
			RubyValue observerClass = RubyApi.Do.rb_const_get(sketchupApi, "AppObserver");
			ThisClass = RubyApi.Do.rb_define_class_under(extensionModule, "CommonObserver", observerClass);
			RubyApi.rb_define_alloc_func_safe(RubyApi.Do, ThisClass, Allocator<ICommonObserver>.Allocate);

			RubyApi.rb_define_method(RubyApi.Do, ThisClass, "on_render_instances_updated", OnRenderInstancesUpdated);
		}

		/// <summary>
		/// Bound with the variable-argument signature (count, argument array, self). parameters[0]
		/// is cast to int for the EntityId, [1] is read as a string and [2] is wrapped as a
		/// ComponentDefinition. The handler returns nil to Ruby.
		/// </summary>
		static RubyValue OnRenderInstancesUpdated(int numberOfParameters, RubyValue[] parameters, RubyValue self)
		{
			var observer = Allocator<ICommonObserver>.Get(self);
			observer.OnRenderInstancesUpdated(new EntityId((int)parameters[0]), (string)parameters[1], new ComponentDefinition(parameters[2]));
			return RubyValue.Nil;
		}

		/// <summary>
		/// Calling this first runs the static constructor, so the Ruby class exists before any
		/// observer object is created.
		/// </summary>
		public static RubyValue GetRubyValue(ICommonObserver observer)
		{
			return Allocator<ICommonObserver>.Get(observer, ThisClass);
		}
	}
}
