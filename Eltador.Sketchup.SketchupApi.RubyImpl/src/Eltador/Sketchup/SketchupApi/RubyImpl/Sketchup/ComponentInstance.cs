/*
 * Wraps a Ruby component instance. Its definition is returned as a new ComponentDefinition
 * wrapper, and its transformation is converted between Ruby Transformation objects and dmat4
 * through Geom.Transformation.
 */
using GlmSharp;

using Eltador.Ruby;

using Eltador.Sketchup.SketchupApi.Sketchup;
using Eltador.Sketchup.SketchupApi.RubyImpl.Geom;

namespace Eltador.Sketchup.SketchupApi.RubyImpl.Sketchup
{
	class ComponentInstance : DrawingElement, IComponentInstance
	{
		public ComponentInstance(RubyValue value)
			: base(value)
		{
		}

		private static readonly RubyId IdDefinition = "definition";
		public IComponentDefinition Definition
		{
			// Each read creates a new wrapper around the same Ruby definition.
			get { return new ComponentDefinition(RubyApi.rb_funcallv(RubyApi.Do, this.Value, IdDefinition)); }
		}

		private static readonly RubyId IdTransformation = "transformation";
		public dmat4 Transformation
		{
			get { return Geom.Transformation.ToMat(RubyApi.rb_funcallv(RubyApi.Do, this.Value, IdTransformation)); }
			// The dmat4 is converted to a Ruby Transformation before it is assigned with
			// transformation=.
			set { RubyApi.rb_funcallv(RubyApi.Do, this.Value, "transformation=", Geom.Transformation.ToRuby(value)); }
		}
	}
}
