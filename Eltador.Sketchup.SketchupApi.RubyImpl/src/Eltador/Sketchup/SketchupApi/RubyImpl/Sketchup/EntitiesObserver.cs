/*
 * Makes a .NET IEntitiesObserver usable from Ruby as Eltador::EntitiesObserver, a subclass of
 * Sketchup::EntitiesObserver. The static constructor defines the class, registers the allocator
 * and binds four callbacks. Each callback finds the .NET observer from self through Allocator,
 * wraps the Ruby collection as Entities, converts the entity argument and returns nil.
 * Entities.AddObserver and RemoveObserver get the Ruby object through GetRubyValue.
 */
using System;
using Eltador.Ruby;
using Eltador.Sketchup.SketchupApi.Sketchup;

namespace Eltador.Sketchup.SketchupApi.RubyImpl.Sketchup
{
	static class EntitiesObserver
	{
		static readonly RubyValue ThisClass;

		static EntitiesObserver()
		{
			RubyValue extensionModule = RubyApi.Do.rb_const_get(RubyApi.Object, "Eltador");
			RubyValue sketchupApi = RubyApi.Do.rb_const_get(RubyApi.Object, "Sketchup");
			RubyValue observerClass = RubyApi.Do.rb_const_get(sketchupApi, "EntitiesObserver");
			ThisClass = RubyApi.Do.rb_define_class_under(extensionModule, "EntitiesObserver", observerClass);
			RubyApi.rb_define_alloc_func_safe(RubyApi.Do, ThisClass, Allocator<IEntitiesObserver>.Allocate);

			RubyApi.rb_define_method(RubyApi.Do, ThisClass, "onElementAdded", OnElementAdded);
			RubyApi.rb_define_method(RubyApi.Do, ThisClass, "onElementModified", OnElementModified);
			RubyApi.rb_define_method(RubyApi.Do, ThisClass, "onElementRemoved", OnElementRemoved);
			RubyApi.rb_define_method(RubyApi.Do, ThisClass, "onEraseEntities", OnEraseEntities);
		}

		public static RubyValue GetRubyValue(IEntitiesObserver observer)
		{
			return Allocator<IEntitiesObserver>.Get(observer, ThisClass);
		}

		/// <summary>
		/// The added entity is wrapped through Entity.Create, so it arrives as its specific wrapper
		/// type.
		/// </summary>
		static RubyValue OnElementAdded(RubyValue self, RubyValue entities, RubyValue entity)
		{
			var observer = Allocator<IEntitiesObserver>.Get(self);
			observer.OnElementAdded(new Entities(entities), Entity.Create(entity));
			return RubyValue.Nil;
		}

		/// <summary>
		/// Wraps the collection and the modified entity the same way as OnElementAdded.
		/// </summary>
		static RubyValue OnElementModified(RubyValue self, RubyValue entities, RubyValue entity)
		{
			var observer = Allocator<IEntitiesObserver>.Get(self);
			observer.OnElementModified(new Entities(entities), Entity.Create(entity));
			return RubyValue.Nil;
		}

		/// <summary>
		/// The removed element arrives as a Ruby integer id, which is cast to int and wrapped in
		/// EntityId rather than as an entity wrapper.
		/// </summary>
		static RubyValue OnElementRemoved(RubyValue self, RubyValue entities, RubyValue entityId)
		{
			var observer = Allocator<IEntitiesObserver>.Get(self);
			observer.OnElementRemoved(new Entities(entities), new EntityId((int)entityId));
			return RubyValue.Nil;
		}

		/// <summary>
		/// Receives only the collection, so the observer is not told which entities were erased.
		/// </summary>
		static RubyValue OnEraseEntities(RubyValue self, RubyValue entities)
		{
			var observer = Allocator<IEntitiesObserver>.Get(self);
			observer.OnEraseEntities(new Entities(entities));
			return RubyValue.Nil;
		}
	}
}
