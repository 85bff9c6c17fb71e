/*
 * Converts a PlaceableAsset into the fixed-layout EltadorAssetData struct that the host calls take
 * by ref. The id and name become zero-padded byte buffers. Vertices are moved into Archicad space.
 * The vertex and index arrays are pinned so the struct can carry raw pointers to them.
 */
using Eltador.Archicad.ArchicadApi;
using Eltador.Archicad.Plugin.Assets;
using Eltador.Archicad.Plugin.RenderingSync.Geometry;
using Eltador.Cad.Assets;
using GlmSharp;
using System.Runtime.InteropServices;
using System.Text;

namespace Eltador.Archicad.Plugin.Assets;

public static class AssetMarshaling
{
    /// <summary>
    /// The caller must invoke cleanupAction only after the native call that reads the returned
    /// struct. Until then both arrays stay pinned; after it, the pointers in the struct no longer
    /// point at pinned memory.
    /// </summary>
    public static EltadorAssetData GetFromAsset(PlaceableAsset asset, out Action cleanupAction)
    {
        var assetData = new EltadorAssetData();

        var idString = asset.Id.ToString();
        var nameString = "Eltador_" + asset.Name;

        assetData.Id = ToFixedLengthByteArray(idString, Encoding.ASCII, EltadorAssetData.IdLengthBytes);
        assetData.Name = ToFixedLengthByteArray(nameString, Encoding.Unicode, EltadorAssetData.NameLengthBytes);

        // Each point gets w = 1, so the inverse world transformation applies translation as well
        // as rotation and scale. The result is then narrowed to single-precision vec3.
        var points = asset.Points.Select(y =>
                (vec3)(ArchicadTransformations.InverseWorldTransformation * new dvec4((dvec3)y, 1)).xyz)
            .ToArray();

        var vertexBufferHandle = GCHandle.Alloc(points, GCHandleType.Pinned);
        assetData.VertexBuffer = vertexBufferHandle.AddrOfPinnedObject();
        assetData.VertexBufferSize = (uint)points.Length;

        var triangleIndexBufferHandle = GCHandle.Alloc(asset.TriangleIndices, GCHandleType.Pinned);
        assetData.TriangleIndexBuffer = triangleIndexBufferHandle.AddrOfPinnedObject();
        assetData.TriangleIndexBufferSize = (uint)asset.TriangleIndices.Length;

        assetData.AssetSourceType = asset.AssetSource;

        cleanupAction = () =>
        {
            vertexBufferHandle.Free();
            triangleIndexBufferHandle.Free();
        };

        return assetData;
    }

    private static byte[] ToFixedLengthByteArray(this string input, Encoding encoding, int maxSizeBytes)
    {
        var terminatingCharSize = encoding.GetByteCount(char.MinValue.ToString());
        var rawBytes = encoding.GetBytes(input ?? string.Empty);
        var bytes = new byte[maxSizeBytes];
        // At most maxSizeBytes minus one character's encoded width is copied, so the tail stays
        // zero as a terminator. For example, Unicode with a 64-byte buffer keeps at most 62 bytes,
        // which is 31 UTF-16 units. ASCII keeps at most 63 bytes.
        Array.Copy(rawBytes, bytes, Math.Min(rawBytes.Length, maxSizeBytes - terminatingCharSize));
        return bytes;
    }
}
