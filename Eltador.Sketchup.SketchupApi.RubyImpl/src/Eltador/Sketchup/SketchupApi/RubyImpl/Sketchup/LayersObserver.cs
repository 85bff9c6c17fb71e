/*
 * Exposes C# ILayersObserver implementations to the host as instances of a Ruby subclass of
 * Sketchup::LayersObserver. The static constructor creates Eltador::LayersObserver, installs an
 * allocator from Allocator<ILayersObserver>, and binds each Ruby callback name to a static method
 * here. GetRubyValue supplies the Ruby object for a C# observer. When the host calls a callback,
 * the method finds the C# observer from self, wraps the Ruby arguments in Layers, Layer or
 * LayerFolder and forwards them. Each callback returns nil to Ruby.
 */
using System;
using Eltador.Ruby;
using Eltador.Sketchup.SketchupApi.Sketchup;

namespace Eltador.Sketchup.SketchupApi.RubyImpl.Sketchup
{
	static class LayersObserver
	{
		static readonly RubyValue ThisClass;

		static LayersObserver()
		{
			// Looks up the Eltador module with rb_const_get, so it must already exist; Layer's
			// static constructor is one place that defines it.
			var eltadorModule = RubyApi.Do.rb_const_get(RubyApi.Object, "Eltador");
			// Sketchup::LayersObserver must also exist, because it becomes the superclass of the
			// new class.
			var sketchupModule = RubyApi.Do.rb_const_get(RubyApi.Object, "Sketchup");
			var layersObserverClass = RubyApi.Do.rb_const_get(sketchupModule, "LayersObserver");
			ThisClass = RubyApi.Do.rb_define_class_under(eltadorModule, "LayersObserver", layersObserverClass);

			// Instances of ThisClass are allocated by Allocator<ILayersObserver>.Allocate, the
			// same helper whose Get calls below turn self back into the C# observer.
			RubyApi.rb_define_alloc_func_safe(RubyApi.Do, ThisClass, Allocator<ILayersObserver>.Allocate);
			RubyApi.rb_define_method(RubyApi.Do, ThisClass, "onCurrentLayerChanged", OnCurrentLayerChanged);
			RubyApi.rb_define_method(RubyApi.Do, ThisClass, "onLayerAdded", OnLayerAdded);
			RubyApi.rb_define_method(RubyApi.Do, ThisClass, "onLayerChanged", OnLayerChanged);
			RubyApi.rb_define_method(RubyApi.Do, ThisClass, "onLayerRemoved", OnLayerRemoved);
			RubyApi.rb_define_method(RubyApi.Do, ThisClass, "onRemoveAllLayers", OnRemoveAllLayers);
			RubyApi.rb_define_method(RubyApi.Do, ThisClass, "onLayerFolderChanged", OnLayerFolderChanged);
			RubyApi.rb_define_method(RubyApi.Do, ThisClass, "onLayerFolderRemoved", OnLayerFolderRemoved);
			RubyApi.rb_define_method(RubyApi.Do, ThisClass, "onParentFolderChanged", OnParentFolderChanged);
		}

		/// <summary>
		/// The first call to this runs the static constructor, so the Ruby class is defined before
		/// any observer is wrapped.
		/// </summary>
		public static RubyValue GetRubyValue(ILayersObserver observer) => Allocator<ILayersObserver>.Get(observer, ThisClass);

		private static RubyValue OnCurrentLayerChanged(RubyValue self, RubyValue layers, RubyValue layer)
		{
			Allocator<ILayersObserver>.Get(self).OnCurrentLayerChanged(new Layers(layers), new Layer(layer));
			return RubyValue.Nil;
		}

		private static RubyValue OnLayerAdded(RubyValue self, RubyValue layers, RubyValue layer)
		{
			Allocator<ILayersObserver>.Get(self).OnLayerAdded(new Layers(layers), new Layer(layer));
			return RubyValue.Nil;
		}

		private static RubyValue OnLayerChanged(RubyValue self, RubyValue layers, RubyValue layer)
		{
			Allocator<ILayersObserver>.Get(self).OnLayerChanged(new Layers(layers), new Layer(layer));
			return RubyValue.Nil;
		}

		/// <summary>
		/// The third Ruby argument is received but not forwarded; the handler gets only the wrapped
		/// collection.
		/// </summary>
		private static RubyValue OnLayerRemoved(RubyValue self, RubyValue layers, RubyValue layerZero)
		{
			Allocator<ILayersObserver>.Get(self).OnLayerRemoved(new Layers(layers));
			return RubyValue.Nil;
		}

		private static RubyValue OnRemoveAllLayers(RubyValue self, RubyValue layers)
		{
			Allocator<ILayersObserver>.Get(self).OnRemoveAllLayers(new Layers(layers));
			return RubyValue.Nil;
		}

		private static RubyValue OnLayerFolderChanged(RubyValue self, RubyValue layers, RubyValue folder)
		{
			Allocator<ILayersObserver>.Get(self).OnLayerFolderChanged(new Layers(layers), new LayerFolder(folder));
			return RubyValue.Nil;
		}

		/// <summary>
		/// As in OnLayerRemoved, the folder argument is dropped and only the collection is
		/// forwarded.
		/// </summary>
		private static RubyValue OnLayerFolderRemoved(RubyValue self, RubyValue layers, RubyValue folder)
		{
			Allocator<ILayersObserver>.Get(self).OnLayerFolderRemoved(new Layers(layers));
			return RubyValue.Nil;
		}

		private static RubyValue OnParentFolderChanged(RubyValue self, RubyValue layers, RubyValue layer)
		{
			Allocator<ILayersObserver>.Get(self).OnParentFolderChanged(new Layers(layers), new Layer(layer));
			return RubyValue.Nil;
		}
	}
}
