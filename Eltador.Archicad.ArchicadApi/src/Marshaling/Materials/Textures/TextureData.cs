/*
 * Native texture entry: Path is a UTF-16 string pointer, while Data and Size are a raw buffer
 * pointer and its length, passed through as they are.
 */
using Eltador.Archicad.ArchicadApi.Materials;

namespace Eltador.Archicad.ArchicadApi.Marshaling.Materials.Textures;

public struct TextureData : IDemarshalable<Archicad.ArchicadApi.Materials.Textures.TextureData>
{
    public IntPtr Path;
    public IntPtr Data;
    public int Size;

    public readonly Archicad.ArchicadApi.Materials.Textures.TextureData Demarshal() => this.ToLocal();
}
