using GlmSharp;
using System.Linq;

namespace Eltador.AssetEditing.Gltf
{
   public static class GltfTextureTransformationHelper
   {
      /// <summary>
      /// Builds scale times rotation, with rotation in radians. For example, scale (2, 1) with
      /// rotation 0 gives diag(2, 1, 1).
      /// </summary>
      public static float[] GetTransformation(double scaleX, double scaleY, double rotation)
      {
         var scaleMat = new mat3((float)scaleX, 0, 0, 0, (float)scaleY, 0, 0, 0, 1);
         var cosR = (float)System.Math.Cos(rotation);
         var sinR = (float)System.Math.Sin(rotation);
         var rotationMat = new mat3(cosR, sinR, 0, -sinR, cosR, 0, 0, 0, 1);

         // The multiplication order must stay scale times rotation, because
         // DecomposeTransformation relies on each row being a scaled rotation row.
         return (scaleMat * rotationMat).ToArray();
      }

      public static (double ScaleX, double ScaleY, double Rotation) DecomposeTransformation(float[] transformation)
      {
         var mat = GlmConverter.Mat3FromArray(transformation);

         //now we have a scaling times a rotation, so in order to separate both,
         //for each row divide by the length of the row vector to get the rotation, like for normalization
         var scaleVec = new vec2 { x = mat.Row0.Length, y = mat.Row1.Length };

         var rotationVec = new vec2 { x = mat[0, 0] / scaleVec.x, y = mat[0, 1] / scaleVec.y };

         // Rotation comes back in the range (-π, π]. A negative scale cannot be recovered; it
         // shows up as a positive scale with a shifted rotation.
         return (scaleVec.x, scaleVec.y, System.Math.Atan2(rotationVec.y, rotationVec.x));
      }
   }
}
