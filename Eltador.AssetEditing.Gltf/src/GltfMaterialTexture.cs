/*
 * Holds a texture's image URI and its per-texture settings. The transformation defaults to the
 * identity 3×3 matrix and brightness defaults to 1.
 */
using GlmSharp;
using System.Linq;

namespace Eltador.AssetEditing.Gltf
{
   public class GltfMaterialTexture
   {
      public GltfMaterialTexture(string textureFilename)
      {
         Transformation = mat3.Identity.ToArray();
         Filename = textureFilename;
      }

      public string Filename { get; }

      /// <summary>
      /// This is true only when Transformation differs from identity, for example after a texture
      /// transform extension sets it.
      /// </summary>
      public bool HasTransformation => GlmConverter.Mat3FromArray(Transformation) != mat3.Identity;

      public float[] Transformation { get; set; }
      public bool IsInverted { get; set; }
      public float Brightness { get; set; } = 1f;
      public bool IsActive => !string.IsNullOrEmpty(Filename);
   }
}
