/*
 * Builds GlmSharp matrices from flat float arrays, such as the node matrix that GltfGeometryParser
 * reads from glTF nodes.
 */
namespace Eltador.AssetEditing.Gltf
{
  using GlmSharp;

  internal static class GlmConverter
  {
    /// <summary>
    /// Convert float array to a 3-by-3 matrix
    /// </summary>
    /// <param name="matrix">Source matrix</param>
    /// <returns>3-by-3 matrix</returns>
    public static mat3 Mat3FromArray(float[] matrix)
    {
      // Values go to the constructor in array order, so the array needs at least 9 entries; a
      // shorter one throws IndexOutOfRangeException.
      return new mat3(
        matrix[ 0 ], matrix[ 1 ], matrix[ 2 ],
        matrix[ 3 ], matrix[ 4 ], matrix[ 5 ],
        matrix[ 6 ], matrix[ 7 ], matrix[ 8 ]);
    }

    /// <summary>
    /// Convert float array to a 4-by-4 matrix
    /// </summary>
    /// <param name="matrix">Source matrix</param>
    /// <returns>4-by-4 matrix</returns>
    public static mat4 Mat4FromArray(float[] matrix)
    {
      // Same in-order copy of 16 values; GetTransformationsByMeshIndex compares the result with
      // mat4.Identity to choose between it and the node's TRS fields.
      return new mat4(
        matrix[ 0 ], matrix[ 1 ], matrix[ 2 ], matrix[ 3 ],
        matrix[ 4 ], matrix[ 5 ], matrix[ 6 ], matrix[ 7 ],
        matrix[ 8 ], matrix[ 9 ], matrix[ 10 ], matrix[ 11 ],
        matrix[ 12 ], matrix[ 13 ], matrix[ 14 ], matrix[ 15 ]
      );
    }
  }
}
