/*
 * Wraps a Ruby Sketchup image, adding only its transformation, which is converted to a GlmSharp
 * dmat4 on every read.
 */
using Eltador.Ruby;
using Eltador.Sketchup.SketchupApi.Sketchup;

namespace Eltador.Sketchup.SketchupApi.RubyImpl.Sketchup
{
    class Image : DrawingElement, IImage
    {
        static readonly RubyId IdTransformation = (RubyId)"transformation";

        public Image(RubyValue value) : base(value)
        {
        }

        public GlmSharp.dmat4 Transformation => Geom.Transformation.ToMat(value.rb_funcall(IdTransformation));
    }
}
