/*
 * Converts between GlmSharp vectors and Ruby objects of VectorClass. Outgoing vectors are built by
 * calling a class method on VectorClass with three doubles. Incoming ones are read by calling the
 * method named by ToArrayId and taking the first three elements.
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
	internal static class VectorConverter
	{
		private static readonly RubyId ToArrayId;
		private static readonly RubyValue VectorClass;
		static VectorConverter()
		{
			ToArrayId = StringTable.GetString(779);
			VectorClass = RubyApi.Interpreter.rb_const_get(RubyApi.Interpreter.rb_const_get(RubyApi.Object, StringTable.GetString(6547)), StringTable.GetString(6739));
		}
		public static RubyValue ToRubyVector(GlmSharp.vec3 vector)
		{
			// Each single-precision component is widened to double before it is passed; widening
			// keeps the exact value.
			return RubyApi.CallMethod(RubyApi.Interpreter, VectorClass, StringTable.GetString(245), unchecked((mrb_float)vector.x), unchecked((mrb_float)vector.y), unchecked((mrb_float)vector.z));
		}
		public static RubyValue ToRubyVector(GlmSharp.dvec3 vector)
		{
			return RubyApi.CallMethod(RubyApi.Interpreter, VectorClass, StringTable.GetString(245), vector.x, vector.y, vector.z);
		}
		public static GlmSharp.dvec3 FromRubyVector(RubyValue value)
		{
			// The call result must convert to a RubyValue array with at least three elements, and
			// each of those elements must convert to a Ruby float.
			RubyValue[] result = (RubyValue[])RubyApi.CallMethod(RubyApi.Interpreter, value, ToArrayId);
			return new GlmSharp.dvec3(unchecked((double)(mrb_float)result[0]), unchecked((double)(mrb_float)result[1]), unchecked((double)(mrb_float)result[2]));
		}
	}
}
