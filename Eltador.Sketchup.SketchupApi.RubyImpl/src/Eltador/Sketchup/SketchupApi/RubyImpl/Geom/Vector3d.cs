/*
 * Builds a Ruby Geom::Vector3d from a double-precision dvec3 by passing its x, y and z, converted
 * to Ruby values, to the class's new.
 */
using Eltador.Ruby;
using GlmSharp;

namespace Eltador.Sketchup.SketchupApi.RubyImpl.Geom
{
	internal static class Vector3D
	{
		private static readonly RubyValue ThisClass =
			RubyApi.Do.rb_const_get(RubyApi.Do.rb_const_get(RubyApi.Object, "Geom"), "Vector3d");

		public static RubyValue ToRuby(dvec3 vector)
		{
			return RubyApi.rb_funcallv(RubyApi.Do, ThisClass, "new",
				(RubyValue)vector.x,
				(RubyValue)vector.y,
				(RubyValue)vector.z);
		}
	}
}
