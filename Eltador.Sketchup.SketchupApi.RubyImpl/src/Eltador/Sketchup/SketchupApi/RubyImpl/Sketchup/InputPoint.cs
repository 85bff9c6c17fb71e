/*
 * Wraps a Ruby input point so tools can pick, draw and query points in a view. Each method
 * forwards to the Ruby method of the matching name. Arguments that are views or input points must
 * implement IRubyInstance so their Ruby value can be passed, otherwise the casts throw
 * InvalidCastException.
 */
using Eltador.Ruby;
using Eltador.Sketchup.SketchupApi.Sketchup;

namespace Eltador.Sketchup.SketchupApi.RubyImpl.Sketchup
{
    public class InputPoint : RubyInstance, IInputPoint
    {
        public InputPoint(RubyValue value) : base(value)
        {
        }

        public bool NeedsDisplay => value.rb_funcall("display?");
        /// <summary>
        /// Entity.Create returns null when Ruby reports no edge.
        /// </summary>
        public IEdge Edge => (IEdge)Entity.Create(value.rb_funcall("edge"));
        public IFace Face => (IFace)Entity.Create(value.rb_funcall("face"));
        public GlmSharp.dvec3 Position => Geom.Point3D.ToDvec(value.rb_funcall("position"));
        public string ToolTip => value.rb_funcall("tooltip");
        public GlmSharp.dmat4 Transformation => Geom.Transformation.ToMat(value.rb_funcall("transformation"));

        public bool IsValid => value.rb_funcall("valid?");

        public IEntity Vertex => Entity.Create(value.rb_funcall("vertex"));

        public void Clear()
        {
            value.rb_funcall("clear");
        }

        public void CopyFrom(IInputPoint source)
        {
            value.rb_funcall("copy!", ((IRubyInstance)source).Value);
        }

        public int DegreesOfFreedom()
        {
            return (int)value.rb_funcall("degrees_of_freedom");
        }

        public int Depth()
        {
            return (int)value.rb_funcall("depth");
        }

        public void Draw(IView view)
        {
            value.rb_funcall("draw", ((IRubyInstance)view).Value);
        }

        public bool Pick(IView view, int x, int y, IInputPoint other)
        {
            // A null other uses the three-argument pick. Otherwise the extra input point is passed
            // as the fourth Ruby argument.
            return other is null
                ? value.rb_funcall("pick", ((IRubyInstance)view).Value, x, y)
                : value.rb_funcall("pick", ((IRubyInstance)view).Value, x, y, ((IRubyInstance)other).Value);
        }

        public void Initialize(GlmSharp.dvec3 point)
        {
            // Calls Ruby initialize on the existing object, which resets it to the given point.
            value.rb_funcall("initialize", Geom.Point3D.ToRuby(point));
        }
    }
}
