using ArchicadMaterialDataMarshaller = Eltador.Archicad.ArchicadApi.Marshaling.Materials.ArchicadMaterialDataMarshaller;
using Eltador.Archicad.ArchicadApi.Materials;
using Eltador.Archicad.ArchicadApi.Materials.Colors;
using Eltador.Archicad.ArchicadApi.Materials.Textures;
using Eltador.Cad.Materials;
using Xunit;

namespace Eltador.Archicad.ArchicadApi.Tests;

public class MaterialMarshallingTests
{
    [Fact]
    public void Material_SurvivesTheTripToTheHostAndBack()
    {
        var material = new ArchicadMaterialData
        {
            Name = "Pool", Index = new LibraryMaterialIndex { Index = 4 }, Shine = 40, TranspPc = 0.2,
            SurfaceRgb = new ApiRgbColor { Red = 0.5 }, IsTransparentPattern = true,
            TextureLocation = "/tex/wood.jpg", TextureContent = [1, 2, 3],
            EltadorMaterialData = new EltadorMaterialData
            {
                Type = MaterialType.Water, WaveHeight = 0.7,
                DiffuseTexture = new ArchicadTexture { Filepath = "/tex/diffuse.png", Content = [9, 8] }
            }
        };

        var toHost = new ArchicadMaterialDataMarshaller.ManagedToNative();
        toHost.FromManaged(material);
        var native = toHost.ToUnmanaged();
        var back = ArchicadMaterialDataMarshaller.NativeToManaged.ConvertToManaged(native);
        toHost.Free();

        Assert.Equal(("Pool", 4, 40.0, 0.5, true), (back.Name, back.Index.Index, back.Shine, back.SurfaceRgb.Red, back.IsTransparentPattern));
        Assert.Equal([1, 2, 3], back.TextureContent);
        Assert.Equal((MaterialType.Water, 0.7), (back.EltadorMaterialData.Type, back.EltadorMaterialData.WaveHeight));
        Assert.Equal([9, 8], back.EltadorMaterialData.DiffuseTexture.Content);
        // An absent bump texture comes back null, not as an empty texture.
        Assert.Null(back.EltadorMaterialData.BumpTexture);
    }

    [Fact]
    public void StoredMaterialData_IsUpdatedFromOlderVersions()
    {
        // A container with no data gives null.
        Assert.Null(EltadorMaterialDataSerializer.Deserialize(new EltadorMaterialDataContainer { Version = 3 }));

        // Version 1 knew neither the wind override nor the exact type; its "Type" holds the type.
        var fromV1 = EltadorMaterialDataSerializer.Deserialize(new EltadorMaterialDataContainer { Version = 1, Data = "{\"Type\":1}" });
        // Version 1 data gets wind override on, and its Type 1 reads as Grass.
        Assert.Equal((MaterialType.Grass, true), (fromV1.Type, fromV1.OverrideWindSettings));

        // Water is stored as Standard for older readers and read back exactly.
        var water = EltadorMaterialDataSerializer.Serialize(new EltadorMaterialData { Type = MaterialType.Water });
        Assert.Contains("\"Type\":0", water.Data);
        Assert.Equal(MaterialType.Water, EltadorMaterialDataSerializer.Deserialize(water).Type);

        // Unreadable JSON gives default data (roughness 0) instead of throwing.
        Assert.Equal(0.0, EltadorMaterialDataSerializer.Deserialize(new EltadorMaterialDataContainer { Version = 3, Data = "{not json" }).Roughness);
    }

    [Fact]
    public void NativeMaterial_GivesEltadorDefaults()
    {
        var lit = EltadorMaterialDataSerializer.CreateFromNativeMaterial(new ArchicadMaterialData
        {
            Shine = 40, EmissionAtt = 0.2, EmissionRgb = new ApiRgbColor { Red = 1 }, TranspPc = 0.1, SurfaceRgb = new ApiRgbColor { Green = 1 }
        });
        // Shine 40 gives roughness 0.6, and red emission at EmissionAtt 0.2 gives emissive
        // strength 10. The tint takes the surface colour.
        Assert.Equal(0.6, lit.Roughness, 9);
        Assert.Equal(10.0, lit.EmissiveStrength, 9);
        Assert.Equal(1.0, lit.TintColor.Color.g);

        // With no emission colour the strength is 0 despite EmissionAtt. With no surface colour
        // the tint's red is 1.
        var dark = EltadorMaterialDataSerializer.CreateFromNativeMaterial(new ArchicadMaterialData { EmissionAtt = 0.2, TranspPc = 0.0 });
        Assert.Equal(0.0, dark.EmissiveStrength);
        Assert.Equal(1.0, dark.TintColor.Color.r);
    }
}
