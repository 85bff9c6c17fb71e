/*
 * Describes one asset handed across the native boundary, converted through LayoutMarshaller to a
 * native layout. It carries a fixed-size id and name and two buffer pointers, each with its size.
 */
using System.Runtime.InteropServices;

namespace Eltador.Archicad.ArchicadApi;

[Serializable]
[System.Runtime.InteropServices.Marshalling.NativeMarshalling(typeof(Marshaling.LayoutMarshaller<EltadorAssetData, Marshaling.NativeLayout.EltadorAssetData>))]
public struct EltadorAssetData
{
    /// <summary>
    /// Id and Name must hold exactly these byte counts, 38 and 256, matching the SizeConst on their
    /// MarshalAs attributes.
    /// </summary>
    public const int IdLengthBytes = 38;
    public const int NameLengthBytes = 256;

    [MarshalAs(UnmanagedType.ByValArray, SizeConst = IdLengthBytes)]
    public byte[] Id;

    [MarshalAs(UnmanagedType.ByValArray, SizeConst = NameLengthBytes)]
    public byte[] Name;

    /// <summary>
    /// Only the address travels with the struct, never the vertex data itself, so the memory must
    /// stay valid while the struct is in use; VertexBufferSize gives its extent.
    /// </summary>
    public nint VertexBuffer;
    public ulong VertexBufferSize;

    public nint TriangleIndexBuffer;
    public ulong TriangleIndexBufferSize;

    public global::Eltador.Cad.Assets.AssetSourceType AssetSourceType;
}
