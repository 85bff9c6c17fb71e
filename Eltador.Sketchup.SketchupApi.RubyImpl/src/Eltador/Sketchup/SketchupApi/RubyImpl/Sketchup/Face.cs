/*
 * Wraps a Ruby Sketchup face, adding mesh export, back material, normal and neighbouring faces to
 * DrawingElement.
 */
using System.Collections.Generic;
using System.Linq;
using Eltador.Ruby;
using Eltador.Sketchup.SketchupApi.Sketchup;

namespace Eltador.Sketchup.SketchupApi.RubyImpl.Sketchup
{
    class Face : DrawingElement, IFace
    {
        static readonly RubyId IdMesh = (RubyId)"mesh";
        static readonly RubyId IdBackMaterial = (RubyId)"back_material";

        public Face(RubyValue value) : base(value)
        {
            // The back material is read once in the constructor, so later changes made in Ruby are
            // not seen by this wrapper.
            BackMaterial = RubyImpl.Sketchup.Material.CreateMaterial(value.rb_funcall(IdBackMaterial));
        }

        public IPolygonMesh Mesh(PolygonMeshFlags flags) =>
            new Geom.PolygonMesh(value.rb_funcall(IdMesh, (RubyValue) (int) flags));

        public IMaterial BackMaterial { get; }
        public IFace[] AdjacentFaces()
        {
            // Use a HashSet since some edges may share more than one distinct face 
            var result = new HashSet<IFace>();
            foreach (var edge in (RubyValue[])value.rb_funcall("edges"))
            foreach (var face in (RubyValue[])edge.rb_funcall("faces"))
                result.Add(new Face(face));
            // Removing this face from the set needs Face wrappers of the same Ruby object to
            // compare equal.
            result.Remove(this);
            return result.ToArray();
        }

        public GlmSharp.dvec3 Normal => Geom.Point3D.ToDvec(value.rb_funcall("normal"));
    }
}
