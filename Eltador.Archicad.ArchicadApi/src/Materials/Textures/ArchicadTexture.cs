using Eltador.Materials.Textures;
using Newtonsoft.Json;

namespace Eltador.Archicad.ArchicadApi.Materials.Textures;

/// <summary>
/// A texture slot of <see cref="EltadorMaterialData"/>. Stored as JSON in the material; the file's bytes
/// travel beside it (<see cref="EltadorMaterialTextureData"/>), not in the JSON.
/// </summary>
[Serializable]
public class ArchicadTexture
{
    /// <summary>
    /// A new instance on each access.
    /// </summary>
    public static ArchicadTexture Default => new()
    {
        Brightness = 1,
        IsInverted = false,
        Filepath = "",
        Height = 1,
        Width = 1,
        Rotation = 0,
        UseExplicitTransformation = false,
    };

    /// <summary>
    /// Video files are not compatible with native materials.
    /// </summary>
    public bool IsCompatibleWithNativeMaterial => !TextureFileExtensions.IsVideoTextureFile(Filepath);

    public string Filepath { get; set; }
    public double Brightness { get; set; }
    public bool IsInverted { get; set; }

    /// <summary>
    /// Set FALSE if Archicad is responsible for correct scaling
    /// </summary>
    public bool UseExplicitTransformation { get; set; }
    public double Width { get; set; }
    public double Height { get; set; }
    public double Rotation { get; set; }

    [JsonIgnore]
    public byte[]? Content { get; set; }
}
