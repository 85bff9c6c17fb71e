using System;
using System.Collections.Generic;
using Eltador.Archicad.ArchicadApi;
using Eltador.Archicad.ArchicadApi.Materials;
using Eltador.Archicad.Plugin.Materials;
using Eltador.Cad.ExportedWorld;
using GlmSharp;

namespace Eltador.Archicad.Plugin.RenderingSync.Geometry;

public class ArchicadGeometryBodyParser : IArchicadGeometryBodyParser
{
  private readonly ViewMaterialCache _viewMaterialCache;

  public ArchicadGeometryBodyParser(ViewMaterialCache viewMaterialCache) => _viewMaterialCache = viewMaterialCache;

  /// <summary>
  /// Polygons occupy consecutive runs of index-buffer entries, and each run's length is taken from
  /// polygonSizes. polygonMaterials must be at least as long as polygonSizes.
  /// </summary>
  public List<ExportedFace> ParseToFaces(SharedGeometryBufferContainer buffers, int numPolygons, int[] polygonSizes, int[] polygonMaterials)
  {
    if (numPolygons <= 0)
    {
      // No Polygons to parse -> return empty face list
      return new List<ExportedFace>();
    }

    var polygonStart = 0;
    var faces = new List<ExportedFace>(polygonSizes.Length);
    // The loop length comes from polygonSizes and not from numPolygons, which is only checked for
    // being at least 1.
    for (var i = 0; i < polygonSizes.Length; i++)
    {
      var polygonSize = polygonSizes[i];
      var body = ParseBody(buffers, polygonStart, polygonSize, polygonMaterials[i]);
      if (body is null)
      {
        // Invalid Polygon (polygonSize < 3) -> continue to next
        polygonStart += Math.Max(polygonSize, 0);
        continue;
      }

      var exportedFace = body.GetExportedFace();
      faces.Add(exportedFace);
      polygonStart += polygonSize;
    }

    return faces;
  }

  class Body
  {
    public List<vec3> Vertices { get; } = new();
    public List<int> Indices { get; } = new();
    public List<vec3> Normals { get; } = new();
    public List<vec2> Uvs { get; } = new();

    /// <summary>
    /// The identifier of the body material.
    /// </summary>
    public ExportId MaterialId { get; init; }

    /// <summary>
    /// Converts a <see cref="Body"/> to the intermediary format <see cref="ExportedFace"/>.
    /// </summary>
    /// <returns>The exported face.</returns>
    public ExportedFace GetExportedFace()
    {
      return new ExportedFace
      {
        IsLayerVisible = true,
        IsVisible = true,
        Id = new ExportId(Guid.NewGuid()),
        Points = Vertices.ToArray(),
        Normals = Normals.ToArray(),
        UvsFront = Uvs.ToArray(),
        TriangleIndices = Indices.ToArray(),
        MaterialFront = MaterialId,
        MaterialBack = MaterialId
      };
    }
  }

  /// <summary>
  /// Parses the geometry data of a 3DElement.
  /// </summary>
  /// <param name="buffers">The buffers that contain the scene geometry.</param>
  /// <param name="polygonStart">The start index of polygon data inside the buffers.</param>
  /// <param name="polygonSize">The number of vertices of the polygon. Must be greater than 2.</param>
  /// <param name="polygonMaterialIndex">The 0-based index of the material for this polygon. If negative, material will be null.</param>
  /// <returns>An instance of <see cref="Body"/>, or null if the polygon size is invalid.</returns>
  private Body? ParseBody(SharedGeometryBufferContainer buffers, int polygonStart, int polygonSize, int polygonMaterialIndex)
  {
    var polygonTriangleIndices = GetTriangulationIndices(polygonSize);
    if (polygonTriangleIndices is null)
    {
      // Can not triangulate -> something is wrong -> skip this polygon
      return null;
    }

    // The view cache is 1-based, hence the +1. A negative index maps to the cache's first entry,
    // but its material is not used.
    var viewMaterialIndex = new ViewMaterialIndex { Index = polygonMaterialIndex + 1 };
    var eltadorMaterial = _viewMaterialCache[viewMaterialIndex];
    var domainBody = new Body
    {
      MaterialId = polygonMaterialIndex >= 0 ? ArchicadMaterial.Identifier.CreateExportId(eltadorMaterial) : ExportId.Empty,
    };

    // Keys are scene vertex indices. Sharing is per polygon only, so across polygons a vertex is
    // duplicated.
    var localIndicesToSceneBufferIndices = new Dictionary<int, int>();

    foreach (var triangleIndex in polygonTriangleIndices)
    {
      // Build 3 separate vertices for each triangle.
      // This is done to keep both the correct vertex AND normal positions per triangle, as each vertex can have a separate normal.

      // access the final buffer indices
      var localBufferIndex = polygonStart + triangleIndex;
      // Positions are looked up through the index buffer, whereas normals and UVs are read at the
      // corner's own buffer slot.
      var sceneIndexBufferIndex = buffers.IndexBuffer[localBufferIndex];

      // ok, so we want to create a new mesh containing custom normals for each polygon-drawing-corner where they collide.
      // we want to optimize: we want a vertex to be present multiple times on different corners, if and only if it has
      // different normals on this different corners.
      // example: a cube has 8 corners, each with 3 normals. We want our mesh to have 8 * 3 = 24 vertices and not 36 which we
      // would have if we just iterate over each triangle of each face

      // below here, we do it in a way that we create each vertex only when needed.
      // due to the indexing above, we know exactly which corner we want to reference:
      // we create a triangle index which takes everything in count, getting its normal, its vertex position.

      // we use a special dictionary that converts 'native' indices into a new index for this special case. 
      var alreadyExportedMappedIndex = localIndicesToSceneBufferIndices.TryGetValue(sceneIndexBufferIndex, out var mappedIndex);
      if (alreadyExportedMappedIndex)
      {
        // Reuse and add existing index
        domainBody.Indices.Add(mappedIndex);
        continue;
      }

      // This index has not been mapped / exported yet -> map and export it
      var exportedIndex = domainBody.Vertices.Count;
      localIndicesToSceneBufferIndices[sceneIndexBufferIndex] = exportedIndex;
      domainBody.Indices.Add(exportedIndex);
      domainBody.Vertices.Add(buffers.VertexBuffer[sceneIndexBufferIndex].ToVec3());
      // Only the first corner's normal and UV are kept for a shared vertex, which holds as long as
      // those stay the same within one polygon.
      domainBody.Normals.Add(buffers.NormalBuffer[localBufferIndex].ToVec3());
      domainBody.Uvs.Add(buffers.UvBuffer[localBufferIndex].ToVec2());
    }

    return domainBody;
  }

  /// <summary>
  /// Gets the indices of triangulated faces around vertex index 0. For example, a 5-vertex face with offset 0 yields the triangulation 0-1-2, 0-2-3, 0-3-4.
  /// </summary>
  /// <param name="vertexCount">The amount of vertices to triangulate. Must be greater than 2.</param>
  /// <returns>The indices around vertex index 0, or null if triangulation is impossible.</returns>
  private static List<int>? GetTriangulationIndices(int vertexCount)
  {
    if (vertexCount <= 2)
      return null;

    var result = new List<int>(3 * (vertexCount - 2));
    for (var vertexIndex = 2; vertexIndex < vertexCount; vertexIndex++)
    {
      result.Add(0);
      result.Add(vertexIndex - 1);
      result.Add(vertexIndex);
    }

    return result;
  }
}
