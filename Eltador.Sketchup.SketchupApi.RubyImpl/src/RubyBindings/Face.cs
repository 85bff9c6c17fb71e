/*
 * Wraps a Ruby face object. The back material is fetched once, in the constructor, while the mesh,
 * the normal and the neighbouring faces are read from Ruby on each call. Neighbours are found by
 * walking each edge of the face to the faces attached to that edge.
 */
using System.Collections.Generic;
using System.Linq;
using GlmSharp;

namespace RubyBindings
{
  internal class Face : DrawingElement, IChild, IDrawable, IDeletable
  {
    /// <summary>
    /// Because this is read only once, later changes on the Ruby side are not seen through
    /// BackMaterial.
    /// </summary>
    private readonly IMaterial backMaterial;
    public Face(RubyValue value) : base(value)
    {
      backMaterial = Material.Wrap(RubyApi.CallMethod(RubyApi.Interpreter, Value, backMaterialId));
    }
    private static readonly RubyId meshId = (RubyId)StringTable.GetString(2352);
    private static readonly RubyId backMaterialId = (RubyId)StringTable.GetString(2361);
    /// <summary>
    /// The flags enum value is converted to int and then to RubyValue, so Ruby receives the plain
    /// numeric flag bits.
    /// </summary>
    public IMesh Mesh(MeshFlags flags) => new MeshObject(RubyApi.CallMethod(RubyApi.Interpreter, Value, meshId, (RubyValue)(int)flags));
    public IMaterial BackMaterial
    {
      get
      {
        return backMaterial;
      }
    }
    public IChild[] AdjacentFaces()
    {
      // A set is used because a face that shares several edges with this one would otherwise
      // appear once per shared edge; duplicates are dropped only as far as Face equality treats
      // wrappers of the same value as equal.
      var faces = new HashSet<IChild>();
      foreach (var edge in (RubyValue[])RubyApi.CallMethod(RubyApi.Interpreter, Value, (RubyId)StringTable.GetString(2328)))
      {
        foreach (var face in (RubyValue[])RubyApi.CallMethod(RubyApi.Interpreter, edge, (RubyId)StringTable.GetString(1596)))
        {
          faces.Add(new Face(face));
        }
      }
      // Drops this face from its own neighbour list, under the same equality rule.
      faces.Remove(this);
      return faces.ToArray();
    }
    public dvec3 Normal => VectorConverter.FromRubyVector(RubyApi.CallMethod(RubyApi.Interpreter, Value, (RubyId)StringTable.GetString(2339)));
  }
}
