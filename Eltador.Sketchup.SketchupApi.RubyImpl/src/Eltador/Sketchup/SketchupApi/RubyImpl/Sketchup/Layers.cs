/*
 * Wraps a Ruby layers collection: it lists the layers and attaches or detaches C# observers
 * through the Ruby objects that LayersObserver provides for them.
 */
using System;
using Eltador.Ruby;
using Eltador.Sketchup.SketchupApi.Sketchup;

namespace Eltador.Sketchup.SketchupApi.RubyImpl.Sketchup
{
	internal class Layers : Entity, ILayers
	{
		private static readonly RubyId IdAt = "at";

		public Layers(RubyValue value) : base(value)
		{
		}

		public void AddObserver(ILayersObserver observer)
		{
			var observerValue = LayersObserver.GetRubyValue(observer);
			RubyApi.rb_funcallv(RubyApi.Do, Value, "add_observer", observerValue);
		}

		public void RemoveObserver(ILayersObserver observer)
		{
			var observerValue = LayersObserver.GetRubyValue(observer);
			RubyApi.rb_funcallv(RubyApi.Do, Value, "remove_observer", observerValue);
		}

		/// <summary>
		/// Reads `length` once, then fetches each index with `at`, making one Ruby call per layer;
		/// a length of 0 yields an empty array.
		/// </summary>
		public ILayer[] GetAllLayers()
		{
			var count = (int)RubyApi.rb_funcallv(RubyApi.Do, Value, "length");

			var array = new RubyValue[count];
			for (int i = 0; i < count; ++i)
				array[i] = RubyApi.rb_funcallv(RubyApi.Do, Value, IdAt, i);

			return Array.ConvertAll<RubyValue, ILayer>(array, value => new Layer(value));
		}
	}
}
