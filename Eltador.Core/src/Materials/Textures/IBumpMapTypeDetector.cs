/*
 * Detects a BumpMapKind from a file path or from raw bytes; mimeType defaults to null.
 */
using Eltador.RendererApi;

namespace Eltador.Materials.Textures
{
    public interface IBumpMapTypeDetector
    {
        BumpMapKind DetectBumpMapType(string filePath);

        BumpMapKind DetectBumpMapType(byte[] imageBytes, string mimeType = null);
    }
}
