/*
 * Native data container passed through unchanged; HasData is true only when Data is non-null.
 */
namespace Eltador.Archicad.ArchicadApi.Marshaling.Materials;

public struct EltadorMaterialDataContainer
{
    public short Version;
    public IntPtr Data;
    public ulong DataSize;
    public IntPtr TextureData;

    public readonly bool HasData => Data != IntPtr.Zero;
}
