/*
 * Converts GlmSharp float and double 3-vectors into Ruby objects by calling a method on a class
 * looked up once, in the static constructor, through a constant nested under Object.
 */
using GlmSharp;

// ReSharper disable InconsistentNaming

namespace RubyBindings
{
	internal static class Vec3Converter
	{
		private static readonly RubyValue m_rb_cls_vector3;

		static Vec3Converter()
		{
			m_rb_cls_vector3 = RubyApi.Interpreter.rb_const_get(RubyApi.Interpreter.rb_const_get(RubyApi.Object, (RubyId)StringTable.GetString(6547)), (RubyId)StringTable.GetString(7836));
		}

		public static RubyValue ToRubyVector(vec3 vector3)
		{
			// The float components are widened to double, so both overloads pass the same Ruby
			// argument types.
			return RubyApi.CallMethod(RubyApi.Interpreter, m_rb_cls_vector3, (RubyId)StringTable.GetString(245), (RubyValue)(double)vector3.x, (RubyValue)(double)vector3.y, (RubyValue)(double)vector3.z);
		}

        public static RubyValue ToRubyVector(dvec3 vector3)
        {
            return RubyApi.CallMethod(RubyApi.Interpreter, m_rb_cls_vector3, (RubyId)StringTable.GetString(245), (RubyValue)vector3.x, (RubyValue)vector3.y, (RubyValue)vector3.z);
        }
    }
}
