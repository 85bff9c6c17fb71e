/*
 * Wraps a Ruby edge and exposes its adjacent faces, wrapping each one as a Face.
 */
using System;

using GlmSharp;

using Eltador.Ruby;

using Eltador.Sketchup.SketchupApi.Sketchup;

namespace Eltador.Sketchup.SketchupApi.RubyImpl.Sketchup
{
	class Edge : DrawingElement, IEdge
	{
		public Edge(RubyValue value)
			: base(value)
		{
		}

		public IFace[] AdjacentFaces()
		{
			var faceValues = (RubyValue[])RubyApi.rb_funcallv(RubyApi.Do, this.Value, "faces");
			return Array.ConvertAll(faceValues, x => (IFace)new Face(x));
		}
	}
}
