using System;
using System.Linq;
using Eltador.Ruby;
using GlmSharp;

namespace Eltador.Sketchup.SketchupApi.RubyImpl.Geom
{
	internal static class Transformation
	{
		private static readonly RubyId IdToArray = "to_a";
		private static readonly RubyValue ThisClass =
			RubyApi.Do.rb_const_get(RubyApi.Do.rb_const_get(RubyApi.Object, "Geom"), "Transformation");

		public static RubyValue ToRuby(dmat4 transformation)
		{
			// Each value is a new Float in Ruby's heap. Until the array holds them they stay on this
			// thread's stack, which Ruby's collector scans: in a .NET array alone they were freed when
			// a later allocation ran the collector.
			Span<RubyValue> values = stackalloc RubyValue[16];
			for (var i = 0; i < 16; i++)
			{
				values[i] = transformation[i];
			}
			var matrixValues = RubyApi.Do.rb_ary_new_from_values(16, values.ToArray());

			return RubyApi.rb_funcallv(RubyApi.Do, ThisClass, "new", matrixValues);
		}

		public static dmat4 ToMat(RubyValue value)
		{
			var arrayValue = (RubyValue[])RubyApi.rb_funcallv(RubyApi.Do, value, IdToArray);

			// The last element is the homogeneous weight; dividing everything by it normalizes the
			// matrix, so a weight of 2 halves every entry and leaves 1 in the corner.
			var scale = (double)arrayValue[15];
			var v = Array.ConvertAll(arrayValue, x => (double)x / scale);
			return new dmat4(
				v[00], v[01], v[02], v[03], 
				v[04], v[05], v[06], v[07], 
				v[08], v[09], v[10], v[11], 
				v[12], v[13], v[14], 1);
		}
	}
}
