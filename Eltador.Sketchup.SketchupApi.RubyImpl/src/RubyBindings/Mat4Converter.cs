/*
 * Converts 4x4 matrices between GlmSharp mat4 values and Ruby objects of a class looked up once,
 * in the static constructor, through a constant nested under Object. Going out, all 16 elements go
 * into a Ruby array passed to that class; coming in, the Ruby object's array form is rescaled into
 * a mat4.
 */
using GlmSharp;
using System.Linq;

// ReSharper disable InconsistentNaming

namespace RubyBindings
{
	internal static class Mat4Converter
	{
		private static readonly RubyId m_rbToArraySymbol;
		private static readonly RubyValue m_rbTransformationClass;

		static Mat4Converter()
		{
			m_rbToArraySymbol = (RubyId)StringTable.GetString(779);
			m_rbTransformationClass = RubyApi.Interpreter.rb_const_get(RubyApi.Interpreter.rb_const_get(RubyApi.Object, (RubyId)StringTable.GetString(6547)), (RubyId)StringTable.GetString(7807));
		}

		public static RubyValue ToRubyMatrix(mat4 transformation)
		{
			// The elements go into the Ruby array in the order the mat4 enumerates them.
			var array = RubyApi.Interpreter.rb_ary_new_from_values(16, transformation.Select(x => (RubyValue)(double)x).ToArray());

			return RubyApi.CallMethod(RubyApi.Interpreter, m_rbTransformationClass, (RubyId)StringTable.GetString(245), array);
		}

		public static mat4 FromRubyMatrix(RubyValue value)
		{
			var data = (RubyValue[])RubyApi.CallMethod(RubyApi.Interpreter, value, m_rbToArraySymbol);

			// Every element is divided by element 15, so an array ending in 2 with element 0 equal
			// to 4 yields 2 there; the last slot is then set to 1 directly.
			double scaleFactor = (double)data[15];
			var temp = System.Array.ConvertAll(data, x => (float)((double)x / scaleFactor));
			return new mat4(temp[0], temp[1], temp[2], temp[3],
							temp[4], temp[5], temp[6], temp[7],
							temp[8], temp[9], temp[10], temp[11],
							temp[12], temp[13], temp[14], 1);
		}
	}
}
