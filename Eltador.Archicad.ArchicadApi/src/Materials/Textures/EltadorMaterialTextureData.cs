using System.Runtime.InteropServices.Marshalling;
using Eltador.Archicad.ArchicadApi.Marshaling.Materials.Textures;

namespace Eltador.Archicad.ArchicadApi.Materials.Textures;

/// <summary>
/// The four texture slots of an Eltador material.
/// </summary>
[NativeMarshalling(typeof(EltadorMaterialTextureDataMarshaller))]
public class EltadorMaterialTextureData
{
    public TextureData? Diffuse { get; set; }

    public TextureData? Bump { get; set; }

    public TextureData? Roughness { get; set; }

    public TextureData? Mask { get; set; }
}
