/*
 * Native layout with four TextureData slots named Diffuse, Bump, Roughness and Mask; Demarshal
 * converts each slot through ToLocal into the managed texture set.
 */
using Eltador.Archicad.ArchicadApi.Marshaling.Materials.Textures;
using Eltador.Archicad.ArchicadApi.Materials;

namespace Eltador.Archicad.ArchicadApi.Marshaling.Materials.Textures;

public struct EltadorMaterialTextureData : IDemarshalable<Archicad.ArchicadApi.Materials.Textures.EltadorMaterialTextureData>
{
    public TextureData Diffuse;
    public TextureData Bump;
    public TextureData Roughness;
    public TextureData Mask;

    public readonly Archicad.ArchicadApi.Materials.Textures.EltadorMaterialTextureData Demarshal() => this.ToLocal();
}
