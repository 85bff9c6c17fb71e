/*
 * Wraps a Ruby Sketchup group as a drawing element exposing its definition, contents and
 * transformation. Each property read calls Ruby again and builds a new wrapper or a GlmSharp
 * dmat4.
 */
using Eltador.Ruby;
using Eltador.Sketchup.SketchupApi.Sketchup;

namespace Eltador.Sketchup.SketchupApi.RubyImpl.Sketchup
{
    class Group : DrawingElement, IGroup
    {
        static readonly RubyId IdDefinition = (RubyId)"definition";
        static readonly RubyId IdEntities = (RubyId)"entities";
        static readonly RubyId IdTransformation = (RubyId)"transformation";

        public Group(RubyValue value) : base(value)
        {
        }

        public IComponentDefinition Definition => new ComponentDefinition(value.rb_funcall(IdDefinition));

        public IEntities Entities => new Entities(value.rb_funcall(IdEntities));

        public GlmSharp.dmat4 Transformation => Geom.Transformation.ToMat(value.rb_funcall(IdTransformation));
    }
}
