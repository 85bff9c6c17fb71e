/*
 * Reads geometry from glTF models in two ways: the box around all triangle primitives, computed
 * from accessor Min and Max alone, or the full vertex and index data read from a separate buffer
 * stream that may need decrypting first. Both ways collect triangle primitives per mesh, find each
 * mesh's transform by walking node parents, and transform the points before merging meshes into
 * one GltfGeometry, shifting indices by the running point count. Level-of-detail numbers are
 * parsed from mesh names such as "lod2" or "lod0-3".
 */
using System.Text.RegularExpressions;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Eltador.AssetEditing.Gltf
{
  using glTFLoader.Schema;
  using GlmSharp;
  using static Eltador.FileFormats.ArrayExtensions;

  /// <summary>
  /// Provides utility for parsing geometry from a glTF asset.
  /// </summary>
  public static class GltfGeometryParser
  {
    // The prefix signify the level of detail of the object or the mesh
    const string LodPrefix = "lod";

    /// <summary>
    /// Gets the bounding box of a glTF model contained in a stream.
    /// </summary>
    /// <param name="gltfStream">Stream containing a glTF model.</param>
    /// <returns>Geometry representing the bounding box of the model.</returns>
    public static GltfGeometry GetBoundingBoxGeometry(Stream gltfStream)
    {
      var gltf = GltfLoader.Load(gltfStream);

      return GetBoundingBoxGeometry(gltf);
    }

    /// <summary>
    /// Gets the geometry of a glTF model contained in the specified input streams.
    /// </summary>
    /// <param name="gltfStream">Stream containing a glTF model.</param>
    /// <param name="bufferStream">Stream containing a raw buffer of vertex data. This will either contain unencrypted data (e.g. from a
    /// ProxyAssetRaw function parameter table), or encrypted data (e.g. from a glTF asset in an ASP manifest).</param>
    /// <returns>The geometry stored in the components of the glTF model.</returns>
    public static GltfGeometry GetGeometry(Stream gltfStream, Stream bufferStream)
    {
      // The glTF is parsed before the buffer because GetGeometryBuffer reads the first buffer's
      // extension to decide whether to decrypt.
      var gltf = GltfLoader.Load(gltfStream);

      var geometryBuffer = GetGeometryBuffer(gltf, bufferStream);

      return GetGeometry(gltf, geometryBuffer);
    }

    /// <summary>
    /// Gets the bounding box of a glTF model contained in a stream.
    /// </summary>
    /// <param name="gltfStream">Stream containing a glTF model.</param>
    /// <returns>Size of the asset represented by the given glTF model.</returns>
    public static vec3 GetAssetSize(Stream gltfStream)
    {
      var geometry = GetBoundingBoxGeometry(gltfStream);
      // GetExtent on the eight box corners gives max minus min per axis, so a box from (0,0,0) to
      // (2,1,3) yields (2,1,3). With no triangle primitives the corners hold both infinities and
      // every extent is positive infinity.
      return GetExtent(geometry.Points);
    }

    /// <summary>
    /// Gets unique levels of detail of an asset from the names of its meshes.
    /// </summary>
    /// <param name="gltfStream"> gltf stream </param>
    /// <returns>Unique LODs of an asset</returns>
    public static List<int> GetAvailableLoDs(Stream gltfStream)
    {
      // Null or empty names are skipped; "lod0-1" and "lod1" give [0,1] and [1], which Distinct
      // and OrderBy turn into [0,1].
      return GltfLoader.Load(gltfStream).Meshes
        .Select(m => m.Name)
        .Where(n => !string.IsNullOrEmpty(n))
        .SelectMany(n => GetLodRangeFromMeshName(n))
        .Distinct()
        .OrderBy(x => x)
        .ToList();
    }

    /// <summary>
    /// Converts level(s) of detail from a mesh name to integer array.
    /// </summary>
    /// <param name="meshName"> mesh name</param>
    /// <returns> An array of levels of detail.</returns>
    public static int[] GetLodRangeFromMeshName(string meshName)
    {
      List<int> lods = new List<int>();
      // Matches "lod", digits, then optionally "-" or "_" and more digits; case is ignored and
      // only the first match counts, so "Tree_LOD2_4" yields "LOD2_4".
      const string pattern = @"lod(\d+)([\-_](\d+))?";

      var match = Regex.Match(meshName, pattern, RegexOptions.IgnoreCase);

      if (match.Success)
      {
        var lod = match.Value;
        // The divider is searched in the matched text, not the whole name, so its Index is
        // relative to the match and separators before "lod" in the name do not interfere.
        var divider = Regex.Match(lod, @"[\-_]");
        if (divider.Success)
        {
          // The lower number lies between the three-letter prefix and the divider: for "lod2_4"
          // the divider index is 4, so Substring(3, 1) gives "2" and the upper bound is "4". A
          // digit run too large for int makes int.Parse throw OverflowException.
          var lowerBound = int.Parse(lod.Substring(LodPrefix.Length, divider.Index - LodPrefix.Length));
          var upperBound = int.Parse(lod.Substring(divider.Index + 1));

          // Inclusive expansion, so 2..4 adds 2, 3 and 4; a lower bound above the upper adds
          // nothing.
          for (int l = lowerBound; l <= upperBound; l++)
          {
            lods.Add(l);
          }
        }
        else
        {
          // With no divider the rest of the match is the number, "lod12" giving 12.
          lods.Add(int.Parse(lod.Substring(LodPrefix.Length)));
        }
      }

      // A name with no match returns an empty array and contributes nothing to GetAvailableLoDs.
      return lods.ToArray();
    }

    /// <summary>
    /// Gets the bounding box of a glTF model.
    /// </summary>
    /// <param name="gltf">glTF model.</param>
    /// <returns>Geometry representing the bounding box of the model.</returns>
    static GltfGeometry GetBoundingBoxGeometry(Gltf gltf)
    {
      var minMax = GetBoundingBox(gltf);

      var min = minMax.Item1;
      var max = minMax.Item2;

      var geometry = new GltfGeometry();

      // Corners 0 to 3 lie on the min.y face and 4 to 7 on the max.y face in the same x/z order,
      // so corner i+4 sits directly above corner i.
      geometry.Points = new[]
      {
        /*  min.x, min.y, min.z*/ min,
        /*  max.x, min.y, min.z*/ new vec3(max.x, min.y, min.z),
        /*  max.x, min.y, max.z*/ new vec3(max.x, min.y, max.z),
        /*  min.x, min.y, max.z*/ new vec3(min.x, min.y, max.z),
        /*  min.x, max.y, min.z*/ new vec3(min.x, max.y, min.z),
        /*  max.x, max.y, min.z*/ new vec3(max.x, max.y, min.z),
        /*  max.x, max.y, max.z*/ max,
        /*  min.x, max.y, max.z*/ new vec3(min.x, max.y, max.z)
      };

      // Twelve triangles, two per box face, indexing the corners above; the first pair 7,6,4 and
      // 6,5,4 covers the max.y face.
      geometry.TriangleIndices = new[]
      {
        7, 6, 4,
        6, 5, 4,
        7, 4, 3,
        4, 0, 3,
        6, 7, 2,
        7, 3, 2,
        5, 6, 1,
        6, 2, 1,
        4, 5, 0,
        5, 1, 0,
        3, 0, 2,
        2, 0, 1,
      };

      return geometry;
    }

    /// <summary>
    /// Gets the minimum and maximum point components in a glTF model.
    /// </summary>
    /// <param name="gltf">glTF model.</param>
    /// <returns>Tuple containing the smallest and largest point components.</returns>
    static System.Tuple<vec3, vec3> GetBoundingBox(Gltf gltf)
    {
      // Starting at opposite infinities lets the first corner set both bounds; if no primitive is
      // found they are returned unchanged.
      vec3 min = vec3.PositiveInfinity;
      vec3 max = vec3.NegativeInfinity;

      var primAccessorIndicesByMesh = GetPrimitiveAccessorIndicesByMeshIndex(gltf);
      var transformations = GetTransformationsByMeshIndex(gltf);

      foreach (var kvp in primAccessorIndicesByMesh)
      {
        int meshIndex = kvp.Key;
        List<int> primAccessorIndices = kvp.Value;

        // A mesh no node references keeps its local coordinates via the identity matrix.
        if (!transformations.TryGetValue(meshIndex, out var transformation))
        {
          transformation = mat4.Identity;
        }

        foreach (int primAccessorIndex in primAccessorIndices)
        {
          var accessor = gltf.Accessors[ primAccessorIndex ];

          // Only the accessor's Min and Max, each needing three entries, are used, never the
          // vertex data. All eight local corners are transformed because a rotation can push any
          // of them outward, e.g. a 45-degree turn about Y.
          vec4[] corners = new vec4[]
          {
            new vec4(accessor.Min[0], accessor.Min[1], accessor.Min[2], 1.0f),
            new vec4(accessor.Min[0], accessor.Min[1], accessor.Max[2], 1.0f),
            new vec4(accessor.Min[0], accessor.Max[1], accessor.Min[2], 1.0f),
            new vec4(accessor.Min[0], accessor.Max[1], accessor.Max[2], 1.0f),
            new vec4(accessor.Max[0], accessor.Min[1], accessor.Min[2], 1.0f),
            new vec4(accessor.Max[0], accessor.Min[1], accessor.Max[2], 1.0f),
            new vec4(accessor.Max[0], accessor.Max[1], accessor.Min[2], 1.0f),
            new vec4(accessor.Max[0], accessor.Max[1], accessor.Max[2], 1.0f)
          };

          foreach (var corner in corners)
          {
            // w is 1 so the translation column applies; xyz then drops w without dividing by it.
            var transformedCorner = transformation * corner;

            // Component-wise min and max keep the result axis-aligned in the transformed space.
            min = glm.Min(min, transformedCorner.xyz);
            max = glm.Max(max, transformedCorner.xyz);
          }
        }
      }

      return new System.Tuple<vec3, vec3>(min, max);
    }

    /// <summary>
    /// Gets the geometry stored in a glTF model.
    /// </summary>
    /// <param name="physProxyGltf">glTF model to read.</param>
    /// <param name="geometryBuffer">Buffer containing points and triangle indices.</param>
    /// <returns>The geometry stored in the components of the glTF model.</returns>
    static GltfGeometry GetGeometry(Gltf physProxyGltf, byte[] geometryBuffer)
    {
      var geometriesByMeshIndex = GetGeometryByMeshIndex(physProxyGltf, geometryBuffer);
      var transformationsByMeshIndex = GetTransformationsByMeshIndex(physProxyGltf);

      var combinedPoints = new List<vec3>();
      var combinedIndices = new List<int>();

      // Each mesh is visited once even if several nodes use it, taking whichever transform
      // GetTransformationsByMeshIndex stored for that mesh index.
      foreach (var kvp in geometriesByMeshIndex)
      {
        var (meshPoints, meshIndices) = kvp.Value;

        // Meshes without a referencing node keep local coordinates, as with the identity used by
        // GetBoundingBox.
        if (transformationsByMeshIndex.TryGetValue(kvp.Key, out var transformation))
        {
          meshPoints = meshPoints.Select(p => (transformation * new vec4(p, 1.0f)).xyz).ToArray();
        }

        // Indices are shifted before the points are appended, while Count still holds the old
        // length: if the first mesh added 8 points, the second mesh's index 0 becomes 8.
        combinedIndices.AddRange(meshIndices.Select(t => t + combinedPoints.Count));
        combinedPoints.AddRange(meshPoints);
      }

      return new GltfGeometry { Points = combinedPoints.ToArray(), TriangleIndices = combinedIndices.ToArray() };
    }

    /// <summary>
    /// Gets the accessor indices per mesh.
    /// </summary>
    /// <param name="gltf">glTF model to read.</param>
    /// <returns>Dictionary of accessor indices keyed by mesh index.</returns>
    static Dictionary<int, List<int>> GetPrimitiveAccessorIndicesByMeshIndex(Gltf gltf)
    {
      var geometriesPerMesh = new Dictionary<int, List<int>>();
      for (int i = 0; i < gltf.Meshes.Length; i++)
      {
        var mesh = gltf.Meshes[ i ];

        // Only TRIANGLES primitives count, so points or lines never enlarge the box.
        var primitives = GetTriangleMeshPrimitives(mesh);

        // Each primitive must have a POSITION attribute, otherwise the lookup throws
        // KeyNotFoundException.
        geometriesPerMesh[ i ] = primitives.Select(p => p.Attributes[ "POSITION" ]).ToList();
      }

      return geometriesPerMesh;
    }

    /// <summary>
    /// Gets the transformations per mesh.
    /// </summary>
    /// <param name="gltf">glTF model to read.</param>
    /// <returns>Transformation of the referencing node keyed by mesh index.</returns>
    public static Dictionary<int, mat4> GetTransformationsByMeshIndex(Gltf gltf)
    {
      var transformations = new Dictionary<int, mat4>();

      // The keys of this map are matched against the numbers in each node's Children list below,
      // so they act as node indices.
      var nodeMap = gltf.Nodes.ToDictionary();

      mat4 GetTransformation(int index)
      {
        var node = nodeMap[ index ];
        // A matrix equal to identity is treated as absent and the node's scale, rotation and
        // translation are composed instead; glTF nodes store either a matrix or TRS values.
        var m = GlmConverter.Mat4FromArray(node.Matrix);

        if (m == mat4.Identity)
        {
          var scale = mat4.Scale(new vec3(node.Scale));
          // The rotation array is x, y, z, w, split into the vector part and w for the quaternion
          // constructor.
          var rotate = new quat(new vec4(node.Rotation).xyz, new vec4(node.Rotation).w).ToMat4;
          var translate = mat4.Translate(new vec3(node.Translation));
          // Applied right to left to column vectors: scale first, then rotate, then translate.
          m = translate * rotate * scale;
        }

        // This assumes that a given node can have no more than one parent node, which appears to be a constraint of glTF.
        var parentNodeIndices = nodeMap
          .Where(kv => kv.Value.Children?.Contains(index) ?? false)
          .Select(kv => kv.Key)
          .ToList();

        // The parent's full matrix is multiplied on the left, recursing up to the root, so root R
        // over child C gives R*C. Each level scans all nodes for a parent, so cost grows with node
        // count times depth.
        if (parentNodeIndices.Any())
        {
          m = GetTransformation(parentNodeIndices.First()) * m;
        }

        return m;
      }

      // Only nodes holding a mesh get an entry; when two nodes share a mesh, the one visited later
      // overwrites the earlier.
      foreach (var kv in nodeMap.Where(kv => kv.Value.Mesh.HasValue))
      {
        var transformation = GetTransformation(kv.Key);
        transformations[ kv.Value.Mesh.Value ] = transformation;
      }

      return transformations;
    }

    /// <summary>
    /// Gets the geometry per mesh.
    /// </summary>
    /// <param name="gltf">glTF model to read.</param>
    /// <param name="geometryBuffer">Buffer containing points and triangle indices.</param>
    /// <returns>Geometry keyed by mesh index.</returns>
    static Dictionary<int, (vec3[], int[])> GetGeometryByMeshIndex(Gltf gltf, byte[] geometryBuffer)
    {
      Dictionary<int, (vec3[] Points, int[] TriangleIndices)> geometriesByMeshIndex = new Dictionary<int, (vec3[] Points, int[] TriangleIndices)>();

      for (int i = 0; i < gltf.Meshes.Length; i++)
      {
        var mesh = gltf.Meshes[ i ];

        // Only TRIANGLES primitives are read, matching the bounding-box path.
        var meshPrimitives = GetTriangleMeshPrimitives(mesh);
        var combinedPoints = new List<vec3>();
        var combinedIndices = new List<int>();

        foreach (var primitive in meshPrimitives)
        {
          var primitiveGeometry = GetGeometryForMeshPrimitive(gltf, geometryBuffer, primitive);

          // Indices are offset by the points already gathered for this mesh, so after a 4-point
          // first primitive a second primitive's index 0 becomes 4.
          combinedIndices.AddRange(primitiveGeometry.TriangleIndices.Select(t => t + combinedPoints.Count));
          combinedPoints.AddRange(primitiveGeometry.Points);
        }

        // Every mesh gets an entry, with empty arrays when it has no triangle primitives.
        geometriesByMeshIndex[ i ] = (combinedPoints.ToArray(), combinedIndices.ToArray());
      }

      return geometriesByMeshIndex;
    }

    /// <summary>
    /// Gets the mesh primitives that reference indices.
    /// </summary>
    /// <param name="mesh">Mesh containing one or more primitives.</param>
    /// <returns>List of primitives.</returns>
    static List<MeshPrimitive> GetTriangleMeshPrimitives(Mesh mesh)
    {
      // Primitives of any other mode are left out of both the bounding box and the geometry.
      return mesh.Primitives.Where(p => p.Mode == MeshPrimitive.ModeEnum.TRIANGLES).ToList();
    }

    /// <summary>
    /// Gets the geometry contained in a mesh primitive.
    /// </summary>
    /// <param name="gltf">glTF model to read.</param>
    /// <param name="geometryBuffer">Buffer containing points and triangle indices.</param>
    /// <param name="primitive">Mesh primitive identifying accessors.</param>
    /// <returns>Geometry extracted from the given mesh primitive.</returns>
    static (vec3[] Points, int[] TriangleIndices) GetGeometryForMeshPrimitive(Gltf gltf, byte[] geometryBuffer, MeshPrimitive primitive)
    {
      // Get the points first

      var verticesAccessorIndex = primitive.Attributes[ "POSITION" ];
      var verticesAccessor = gltf.Accessors[ verticesAccessorIndex ];

      // An accessor without bufferView has no bytes to read from this buffer, so it is rejected.
      if (verticesAccessor.BufferView == null)
      {
        throw new InvalidDataException("No buffer view defined for vertices");
      }

      var verticesView = gltf.BufferViews[ verticesAccessor.BufferView.Value ];

      // The whole view is read as packed float triples from its byte offset; a 120-byte view gives
      // 10 points, which must equal the accessor Count checked below.
      var vertices = ExtractPointsFromBuffer(geometryBuffer, verticesView.ByteOffset, verticesView.ByteLength);

      if (vertices.Length != verticesAccessor.Count)
      {
        throw new InvalidDataException($"Incorrect number of vertices; expected: {verticesAccessor.Count}, found: {vertices.Length}");
      }

      // Now get the triangle indices

      if (!primitive.Indices.HasValue)
      {
        // A primitive without indices uses its points in order, so 6 points give 0..5, two
        // triangles.
        return (vertices, Enumerable.Range(0, vertices.Length).ToArray());
      }

      var primitiveIndicesAccessorIndex = primitive.Indices.Value;
      var primitiveIndicesAccessor = gltf.Accessors[ primitiveIndicesAccessorIndex ];

      if (primitiveIndicesAccessor.BufferView == null)
      {
        throw new InvalidDataException("No buffer view defined for triangle indices");
      }

      var primitiveIndicesView = gltf.BufferViews[ primitiveIndicesAccessor.BufferView.Value ];

      // The accessor's component type sets how many bytes each index takes.
      var triangleIndices = ExtractTriangleIndicesFromBuffer(geometryBuffer, primitiveIndicesView, primitiveIndicesAccessor.ComponentType);

      // A mismatch means the view holds more or other data than the accessor describes, so the
      // primitive is rejected.
      if (triangleIndices.Length != primitiveIndicesAccessor.Count)
      {
        throw new InvalidDataException($"Incorrect number of triangle indices; expected: {primitiveIndicesAccessor.Count}, found: {triangleIndices.Length}");
      }

      return (vertices, triangleIndices);
    }

    /// <summary>
    /// Gets the buffer containing geometry for a glTF model.
    /// </summary>
    /// <param name="gltf">glTF model containing buffer metadata.</param>
    /// <param name="geometryBufferStream">Stream containing buffer data.</param>
    /// <returns>Buffer containing points and triangle indices.</returns>
    public static byte[] GetGeometryBuffer(Gltf gltf, Stream geometryBufferStream)
    {
      byte[] buffer;

      // The whole stream is copied into memory; it is read to its end and not disposed here.
      using (var ms = new MemoryStream())
      {
        geometryBufferStream.CopyTo(ms);
        buffer = ms.ToArray();
      }

      // Only the first buffer's extensions are consulted.
      var physProxyBuffer = gltf.Buffers[ 0 ];

      // phys proxy glTF files in this stream are expected to only have one buffer.

      if (physProxyBuffer.Extensions?.TryGetValue("ENS_buffer", out var oRawData) == true)
      {
        // Reached only when the first buffer has an ENS_buffer extension; its iv and
        // decodedByteLength are read from the extension JSON and passed with the raw bytes to
        // GltfBufferCryptor.DecryptBuffer.
        var asJToken = (Newtonsoft.Json.Linq.JToken) oRawData;
        var decodedByteLength = (int) asJToken.SelectToken("decodedByteLength");
        var iv = asJToken.SelectToken("iv").ToObject<byte[]>();

        return GltfBufferCryptor.DecryptBuffer(iv, decodedByteLength, buffer);
      }

      // Without that extension the bytes are returned exactly as read.
      return buffer;
    }

    /// <summary>
    /// Extracts points (vertices) from a buffer by assuming the points are of type float and the stride is within a float3.
    /// </summary>
    /// <param name="buffer">Buffer containing point data.</param>
    /// <param name="offset">Offset of points within the buffer.</param>
    /// <param name="length">Length of the points in the buffer.</param>
    static vec3[] ExtractPointsFromBuffer(byte[] buffer, int offset, int length)
    {
      const int elementsPerPoint = 3;

      var points = new List<vec3>();

      // The MemoryStream spans only offset to offset+length, so reading stops at the end of the
      // view.
      using (var ms = new MemoryStream(buffer, offset, length))
      {
        float[] pointElements = new float[elementsPerPoint];

        int currentElement = 0;

        using (var br = new BinaryReader(ms))
        {
          // BinaryReader reads little-endian floats; three consecutive floats make one point.
          while (ms.Position != ms.Length)
          {
            pointElements[ currentElement ] = br.ReadSingle();

            // A point is emitted after every third float; one or two trailing floats are dropped,
            // and a length not divisible by 4 makes ReadSingle throw EndOfStreamException.
            if (currentElement == (elementsPerPoint - 1))
            {
              currentElement = 0;
              // The vec3 takes the three values now, so the same scratch array is refilled for the
              // next point.
              points.Add(new vec3(pointElements));
            }
            else
            {
              currentElement++;
            }
          }
        }
      }

      return points.ToArray();
    }

    /// <summary>
    /// Extracts triangle indices from a buffer by reading each index according to its component type.
    /// </summary>
    /// <param name="buffer">Buffer containing triangle index data.</param>
    /// <param name="bufferView">Buffer view locating the triangle indices within the buffer.</param>
    /// <param name="componentType">Component type of the triangle indices.</param>
    static int[] ExtractTriangleIndicesFromBuffer(byte[] buffer, BufferView bufferView, Accessor.ComponentTypeEnum componentType)
    {
      var indices = new List<int>();

      // The reader is limited to the view's byte range, as for the points.
      using (var ms = new MemoryStream(buffer, bufferView.ByteOffset, bufferView.ByteLength))
      {
        using (var br = new BinaryReader(ms))
        {
          while (ms.Position != ms.Length)
          {
            // Each index is read at the width of its type: one byte for BYTE types, two for SHORT
            // types, four for UNSIGNED_INT.
            switch (componentType)
            {
              case Accessor.ComponentTypeEnum.UNSIGNED_BYTE:
                indices.Add(br.ReadByte());
              break;
              case Accessor.ComponentTypeEnum.BYTE:
                indices.Add(br.ReadSByte());
              break;
              case Accessor.ComponentTypeEnum.UNSIGNED_SHORT:
                indices.Add(br.ReadUInt16());
              break;
              case Accessor.ComponentTypeEnum.SHORT:
                indices.Add(br.ReadInt16());
              break;
              case Accessor.ComponentTypeEnum.UNSIGNED_INT:
                indices.Add(br.ReadInt32());
              break;
            }
          }
        }
      }

      return indices.ToArray();
    }

    /// <summary>
    /// Gets the extents (dimensions) of points.
    /// </summary>
    /// <param name="points">Point to extract dimensions from.</param>
    /// <returns>X, Y, and Z extents.</returns>
    static vec3 GetExtent(vec3[] points)
    {
      // Extent per axis is max minus min over all points; an empty array makes Max throw
      // InvalidOperationException.
      var width = points.Max(p => p.x) - points.Min(p => p.x);
      var height = points.Max(p => p.y) - points.Min(p => p.y);
      var depth = points.Max(p => p.z) - points.Min(p => p.z);

      return new vec3(width, height, depth);
    }
  }
}
