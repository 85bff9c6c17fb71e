/*
 * Exposes C# IMaterialsObserver implementations to the host as instances of
 * Eltador::MaterialsObserver, a Ruby subclass of Sketchup::MaterialsObserver, set up the same way
 * as LayersObserver. Each callback finds the C# observer from self, wraps the material through
 * Material.CreateMaterial, forwards it and returns nil. The collection argument is never
 * forwarded.
 */
using System;
using Eltador.Ruby;
using Eltador.Sketchup.SketchupApi.Sketchup;

namespace Eltador.Sketchup.SketchupApi.RubyImpl.Sketchup
{
	static class MaterialsObserver
	{
		static readonly RubyValue ThisClass;

		static MaterialsObserver()
		{
			// The Eltador module must already be defined here too, because this code uses
			// rb_const_get rather than defining the module.
			var eltadorModule = RubyApi.Do.rb_const_get(RubyApi.Object, "Eltador");
			var sketchupModule = RubyApi.Do.rb_const_get(RubyApi.Object, "Sketchup");
			var materialsObserverClass = RubyApi.Do.rb_const_get(sketchupModule, "MaterialsObserver");
			ThisClass = RubyApi.Do.rb_define_class_under(eltadorModule, "MaterialsObserver", materialsObserverClass);

			RubyApi.rb_define_alloc_func_safe(RubyApi.Do, ThisClass, Allocator<IMaterialsObserver>.Allocate);
			RubyApi.rb_define_method(RubyApi.Do, ThisClass, "onMaterialAdd", OnMaterialAdd);
			RubyApi.rb_define_method(RubyApi.Do, ThisClass, "onMaterialChange", OnMaterialChange);
			RubyApi.rb_define_method(RubyApi.Do, ThisClass, "onMaterialRemove", OnMaterialRemove);
			RubyApi.rb_define_method(RubyApi.Do, ThisClass, "onMaterialUndoRedo", OnMaterialUndoRedo);
			RubyApi.rb_define_method(RubyApi.Do, ThisClass, "onMaterialSetCurrent", OnMaterialSetCurrent);
		}

		public static RubyValue GetRubyValue(IMaterialsObserver observer) => Allocator<IMaterialsObserver>.Get(observer, ThisClass);

		/// <summary>
		/// Add and change notifications are forwarded only when the material does not report itself
		/// deleted.
		/// </summary>
		private static RubyValue OnMaterialAdd(RubyValue self, RubyValue materials, RubyValue material)
		{
			var impl = Allocator<IMaterialsObserver>.Get(self);
			var m = Material.CreateMaterial(material);
			if (!m.IsDeleted) impl.OnMaterialAdd(m);
			return RubyValue.Nil;
		}

		private static RubyValue OnMaterialChange(RubyValue self, RubyValue materials, RubyValue material)
		{
			var impl = Allocator<IMaterialsObserver>.Get(self);
			var m = Material.CreateMaterial(material);
			if (!m.IsDeleted) impl.OnMaterialChange(m);
			return RubyValue.Nil;
		}

		/// <summary>
		/// Remove, undo/redo and set-current forward whatever CreateMaterial returns, so a handler
		/// may receive a DeletedMaterial whose members throw, or null for a nil argument.
		/// </summary>
		private static RubyValue OnMaterialRemove(RubyValue self, RubyValue materials, RubyValue material)
		{
			Allocator<IMaterialsObserver>.Get(self).OnMaterialRemove(Material.CreateMaterial(material));
			return RubyValue.Nil;
		}

		private static RubyValue OnMaterialUndoRedo(RubyValue self, RubyValue materials, RubyValue material)
		{
			Allocator<IMaterialsObserver>.Get(self).OnMaterialUndoRedo(Material.CreateMaterial(material));
			return RubyValue.Nil;
		}

		private static RubyValue OnMaterialSetCurrent(RubyValue self, RubyValue materials, RubyValue material)
		{
			Allocator<IMaterialsObserver>.Get(self).OnMaterialSetCurrent(Material.CreateMaterial(material));
			return RubyValue.Nil;
		}
	}
}
