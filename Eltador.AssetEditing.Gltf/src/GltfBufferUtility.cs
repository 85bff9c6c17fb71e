/*
 * Reads or rewrites the URI of the first buffer of a glTF document, parsing the whole input stream
 * through GltfLoader each time and saving the full model on rewrite.
 */
namespace Eltador.AssetEditing.Gltf
{
  using System.IO;

  public static class GltfBufferUtility
  {
    public static string GetBufferFileName(Stream gltfStream)
    {
      var gltfFile = GltfLoader.Load(gltfStream);

      // Percent escapes are decoded, so "a%20b.bin" comes back as "a b.bin"; a model without
      // buffers throws here.
      return System.Uri.UnescapeDataString(gltfFile.Buffers[ 0 ].Uri);
    }

    public static void ChangeBufferFileName(Stream gltfStream, Stream outputGltfStream, string bufferFileName)
    {
      var gltfFile = GltfLoader.Load(gltfStream);

      gltfFile.Buffers[ 0 ].Uri = bufferFileName;

      glTFLoader.Interface.SaveModel(gltfFile, outputGltfStream);
    }
  }
}
