using GlmSharp;

namespace Eltador.AssetEditing.Gltf
{
  /// <summary>
  /// Representation of triangular geometry.
  /// </summary>
  public class GltfGeometry
  {
    /// <summary>
    /// Gets or sets the points in the mesh.
    /// </summary>
    public vec3[] Points { get; set; }

    /// <summary>
    /// Gets or sets the indices of points that define the triangles that make up the mesh.
    /// </summary>
    public int[] TriangleIndices { get; set; }
  }
}
