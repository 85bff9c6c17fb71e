/*
 * Makes a .NET IDefinitionsObserver usable from Ruby as Eltador::DefinitionsObserver, a subclass
 * of Sketchup::DefinitionsObserver. The static constructor defines the class, registers the
 * Allocator allocator and binds onComponentAdded and onComponentRemoved. Each Ruby callback finds
 * the .NET observer from self and forwards the event. Callers get the Ruby object to register
 * through GetRubyValue.
 */
using System;
using Eltador.Ruby;
using Eltador.Sketchup.SketchupApi.Sketchup;

namespace Eltador.Sketchup.SketchupApi.RubyImpl.Sketchup
{
	static class DefinitionsObserver
	{
		static readonly RubyValue ThisClass;

		static DefinitionsObserver()
		{
			RubyValue extensionModule = RubyApi.Do.rb_const_get(RubyApi.Object, "Eltador");
			RubyValue sketchupApi = RubyApi.Do.rb_const_get(RubyApi.Object, "Sketchup");
			RubyValue observerClass = RubyApi.Do.rb_const_get(sketchupApi, "DefinitionsObserver");
			ThisClass = RubyApi.Do.rb_define_class_under(extensionModule, "DefinitionsObserver", observerClass);
			RubyApi.rb_define_alloc_func_safe(RubyApi.Do, ThisClass, Allocator<IDefinitionsObserver>.Allocate);

			RubyApi.rb_define_method(RubyApi.Do, ThisClass, "onComponentAdded", OnComponentAdded);
			RubyApi.rb_define_method(RubyApi.Do, ThisClass, "onComponentRemoved", OnComponentRemoved);
		}

		public static RubyValue GetRubyValue(IDefinitionsObserver observer)
		{
			return Allocator<IDefinitionsObserver>.Get(observer, ThisClass);
		}

		/// <summary>
		/// Uses the fixed three-argument signature. The definitions collection is ignored, and only
		/// the added definition is wrapped and passed on.
		/// </summary>
		static RubyValue OnComponentAdded(RubyValue self, RubyValue definitions, RubyValue definition)
		{
			var observer = Allocator<IDefinitionsObserver>.Get(self);
			observer.OnComponentAdded(new ComponentDefinition(definition));
			return RubyValue.Nil;
		}

		/// <summary>
		/// Neither the definitions collection nor the removed definition reaches the .NET observer;
		/// it only learns that some definition was removed.
		/// </summary>
		static RubyValue OnComponentRemoved(RubyValue self, RubyValue definitions, RubyValue definition)
		{
			var observer = Allocator<IDefinitionsObserver>.Get(self);
			observer.OnComponentRemoved();
			return RubyValue.Nil;
		}
	}
}
