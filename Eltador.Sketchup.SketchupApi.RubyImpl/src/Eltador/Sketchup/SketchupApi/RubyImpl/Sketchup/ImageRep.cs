/*
 * Wraps a Ruby image representation, reading its size, pixel depth, row padding and raw bytes from
 * Ruby on each call.
 */
using Eltador.Ruby;
using Eltador.Sketchup.SketchupApi.Sketchup;

namespace Eltador.Sketchup.SketchupApi.RubyImpl.Sketchup
{
    class ImageRep : RubyInstance, IImageRep
    {
        ImageRep(RubyValue value) : base(value)
        {
        }

        /// <summary>
        /// The private constructor forces creation through this method, which maps nil to null.
        /// </summary>
        public static IImageRep Create(RubyValue value) => value == RubyValue.Nil ? null : new ImageRep(value);

        public int BitsPerPixel => (int)value.rb_funcall("bits_per_pixel");

        public int Height => (int)value.rb_funcall("height");

        public int Width => (int)value.rb_funcall("width");

        public int RowPadding => (int)value.rb_funcall("row_padding");
        public byte[] GetData() => value.rb_funcall("data").AsRawByteString();
    }
}
