/*
 * Turns a glTF JSON stream into edited bytes according to a GltfWriterConfiguration. It parses the
 * stream, applies the combined scale and up-axis transform, then material overrides, vertex color
 * stripping and LOD renaming, in that order, and serializes the result.
 */
using GlmSharp;
using Eltador.AssetEditing.Gltf;
using Eltador.FileFormats;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Eltador.AssetEditing.Gltf.Export;

public static class GltfWriter
{
   public static byte[] Write(Stream sourceGltfStream, GltfWriterConfiguration gltfConfiguration)
   {
      GltfExport gltfExport = SetupExport(sourceGltfStream);

      var scalingFactor = gltfConfiguration.ScalingFactor;
      mat3 upAxisTransformation = GetUpAxisTransformation(gltfConfiguration.UpAxis);

      // Scalar times rotation. A factor of 0.01 with Y up gives a diagonal of 0.01, while 1 with Y
      // up gives identity, in which case SetTransformation does nothing.
      mat3 transformationMatrix =  scalingFactor * upAxisTransformation;
      gltfExport.SetTransformation(new mat4(transformationMatrix));

      // A null or empty override list skips material processing entirely, leaving the extension
      // and texture arrays as they were.
      if (gltfConfiguration.MaterialOverrides?.Any() == true)
         gltfExport.UpdateMaterials(gltfConfiguration.MaterialOverrides);

      if (gltfConfiguration.StripVertexColors)
         gltfExport.StripVertexColors();

      if (gltfConfiguration.StripLods)
         gltfExport.StripLods();

      return gltfExport.ToByteArray();
   }

   private static mat3 GetUpAxisTransformation(Axis axis)
   {
      // Axes other than X and Z, including Y, get no rotation.
      return axis switch
      {
         Axis.X => Calculator.GetXAxisToUpAxisRotation(),
         Axis.Z => Calculator.GetZAxisToUpAxisRotation(),
         _ => mat3.Identity
      };
   }

   private static GltfExport SetupExport(Stream sourceGltfStream)
   {
      // The input is read fully as text and must be JSON. StreamReader detects the encoding and
      // defaults to UTF-8.
      using var destinationStream = new MemoryStream();
      using var reader = new StreamReader(destinationStream);

      sourceGltfStream.CopyTo(destinationStream);
      destinationStream.Seek(0, SeekOrigin.Begin);
      var jsonContent = reader.ReadToEnd();

      var gltf = JObject.Parse(jsonContent);

      return new GltfExport(gltf);
   }
}
