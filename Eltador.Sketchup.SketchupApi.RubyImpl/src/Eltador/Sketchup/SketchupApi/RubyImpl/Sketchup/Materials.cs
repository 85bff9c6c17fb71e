/*
 * Wraps the Ruby materials collection: it lists and adds materials, gets and sets the current one,
 * and attaches C# observers through MaterialsObserver wrapper objects. Every material it returns
 * comes from Material.CreateMaterial.
 */
using System;
using Eltador.Ruby;
using Eltador.Sketchup.SketchupApi.Sketchup;

namespace Eltador.Sketchup.SketchupApi.RubyImpl.Sketchup
{
	internal class Materials : RubyInstance, IMaterials
	{
		private static readonly RubyId IdAt = "at";
		private static readonly RubyId IdLength = "length";
		private static readonly RubyId IdCurrentGet = "current";
		private static readonly RubyId IdCurrentSet = "current=";

		public Materials(RubyValue value) : base(value)
		{
		}

		/// <summary>
		/// Uses the same length-then-`at` walk as Layers.GetAllLayers; each entry passes through
		/// CreateMaterial, so a nil entry becomes null and a deleted one becomes a DeletedMaterial.
		/// </summary>
		public IMaterial[] GetAllMaterials()
		{
			int count = (int)RubyApi.rb_funcallv(RubyApi.Do, Value, IdLength);

			var array = new RubyValue[count];
			for (int i = 0; i < count; ++i)
				array[i] = RubyApi.rb_funcallv(RubyApi.Do, Value, IdAt, i);

			return Array.ConvertAll(array, Material.CreateMaterial);
		}

		public IMaterial Add(string name)
		{
			return Material.CreateMaterial(
				RubyApi.rb_funcallv(RubyApi.Do, Value, "add", name));
		}

		public void AddObserver(IMaterialsObserver observer)
		{
			var observerValue = MaterialsObserver.GetRubyValue(observer);
			RubyApi.rb_funcallv(RubyApi.Do, Value, "add_observer", observerValue);
		}
		public void RemoveObserver(IMaterialsObserver observer)
		{
			var observerValue = MaterialsObserver.GetRubyValue(observer);
			RubyApi.rb_funcallv(RubyApi.Do, Value, "remove_observer", observerValue);
		}

		public IMaterial Current
		{
			get => Material.CreateMaterial(RubyApi.rb_funcallv(RubyApi.Do, Value, IdCurrentGet));

			// Only a live Material hands over its Ruby value; null, a DeletedMaterial or any other
			// IMaterial implementation sends nil.
			set
			{
				if(value is Material material)
					RubyApi.rb_funcallv(RubyApi.Do, Value, IdCurrentSet, material.Value);
				else
					RubyApi.rb_funcallv(RubyApi.Do, Value, IdCurrentSet, RubyValue.Nil);
			}
		}
	}
}
