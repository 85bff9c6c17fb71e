/*
 * Maps camera position and angles field by field between the PanoramaCamera model and the
 * lowercase-named PanoramaCameraParams DTO, and re-encodes image bytes as JPEG.
 */
using System.IO;
using Eltador.IO;
using Eltador.Panorama.Dto;

namespace Eltador.Panorama;

public static class PanoramaUtils
{
   public static PanoramaCamera ConvertCameraParams(PanoramaCameraParams camera)
   {
      return new PanoramaCamera()
      {
         X = camera.x,
         Y = camera.y,
         Z = camera.z,
         Roll = camera.roll,
         Pitch = camera.pitch,
         Yaw = camera.yaw
      };
   }

   public static PanoramaCameraParams ConvertCameraParams(PanoramaCamera camera)
   {
      return new PanoramaCameraParams()
      {
         pitch = camera.Pitch,
         roll = camera.Roll,
         yaw = camera.Yaw,
         x = camera.X,
         y = camera.Y,
         z = camera.Z
      };
   }

   /// <summary>
   /// Decodes the bytes with BitmapTools and encodes one frame at the given quality, 95 by default,
   /// with empty jpg metadata. ToArray returns everything written to the stream, whatever its
   /// current position.
   /// </summary>
   public static byte[] ConvertToJpeg(byte[] imageBytes, int quality = 95)
   {
      var bitmap = BitmapTools.Load(imageBytes);
      using var memoryStream = new MemoryStream();
      var encoder = new System.Windows.Media.Imaging.JpegBitmapEncoder { QualityLevel = quality };
      encoder.Frames.Add(System.Windows.Media.Imaging.BitmapFrame.Create(bitmap, null, new System.Windows.Media.Imaging.BitmapMetadata("jpg"), null));
      encoder.Save(memoryStream);
      return memoryStream.ToArray();
   }
}
