/*
 * Converts colors between Ruby Sketchup::Color objects and GlmSharp byte vectors ordered red,
 * green, blue, alpha.
 */
using Eltador.Ruby;
using static Eltador.Ruby.RubyApi;
using GlmSharp;

namespace Eltador.Sketchup.SketchupApi.RubyImpl.Sketchup
{
    static class Color
    {
        private static readonly RubyValue ThisClass;

        static Color() => ThisClass = RubyApi.Do.rb_const_get(RubyApi.Do.rb_const_get(RubyApi.Object, "Sketchup"), "Color");

        public static gvec4<byte> ToGlm(RubyValue value)
        {
            // Each channel is read as a Ruby integer and cast to byte; alpha is read first but
            // packed last, as (r, g, b, a).
            var alpha = (byte) (int) RubyApi.Do.rb_funcallv(value, "alpha");
            var red = (byte) (int) RubyApi.Do.rb_funcallv(value, "red");
            var green = (byte) (int) RubyApi.Do.rb_funcallv(value, "green");
            var blue = (byte) (int) RubyApi.Do.rb_funcallv(value, "blue");

            return new gvec4<byte>(red, green, blue, alpha);
        }

        public static RubyValue ToRuby(gvec4<byte> color)
        {
            // Builds the color through Sketchup::Color.new with the four channels in r, g, b, a
            // order.
            return RubyApi.Do.rb_funcallv(ThisClass, "new", (RubyValue)color.r, (RubyValue)color.g, (RubyValue)color.b,
                (RubyValue)color.a);
        }
    }
}
