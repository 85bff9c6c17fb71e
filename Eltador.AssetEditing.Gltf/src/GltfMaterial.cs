/*
 * Holds the render settings of one glTF material: colors, four texture slots, bump, metallic,
 * specular, roughness and refraction values, plus optional grass and water parameters, with
 * defaults set by initializers and the constructor. GetActiveTextureSlots filters the texture
 * slots down to those in use, and GetTextureFiles builds on it to list each referenced file once,
 * so both depend on the IsActive flag of each slot.
 */
namespace Eltador.AssetEditing.Gltf
{
  using System.Collections.Generic;
  using System.Linq;
  using Eltador.Materials;

  /// <summary>
  /// glTF materials contain manifest metadata that dictates how the asset is applied in Eltador.
  /// </summary>
  public class GltfMaterial
  {
    /// <summary>
    /// Gets the name of the material.
    /// </summary>
    public string Name { get; set; }

    /// <summary>
    /// Gets the roughness type of the material.
    /// </summary>
    public int Type { get; set; }

    /// <summary>
    /// Gets if the material faces are rendered one way (single sided) or both ways (double sided).
    /// </summary>
    public bool DoubleSided { get; set; }

    /// <summary>
    /// Gets the color an untextured asset's surface will render as.
    /// </summary>
    public float[] AlbedoColor { get; set; }

    /// <summary>
    /// Gets the albedo texture associated with the material.
    /// </summary>
    public GltfMaterialTexture AlbedoTexture { get; set; }

    /// <summary>
    /// Gets the opacity (or lack of transparency) of the material.
    /// </summary>
    public float Opacity => AlbedoColor?[ 3 ] ?? 0;

    /// <summary>
    /// Gets the mask texture associated with the material, representing areas of opacity and transparency.
    /// </summary>
    public GltfMaterialTexture MaskTexture { get; set; }

    /// <summary>
    /// Gets the color of the material's transparency (alpha = 1.0) or translucency (alpha < 1.0).
    /// </summary>
    public float[] TintColor { get; set; }

    /// <summary>
    /// Gets whether transparent or translucent surface are rendered as solid (for glass-type materials).
    /// </summary>
    public bool IsSolidGlass { get; set; }

    /// <summary>
    /// Gets the color of emitted light.
    /// </summary>
    public float[] EmissiveColor { get; set; }

    /// <summary>
    /// Gets the strength of light emission.
    /// </summary>
    public float EmissiveStrength { get; set; }

    /// <summary>
    /// Gets the bump mapping intensity.
    /// </summary>
    public float BumpAmount { get; set; } = 3;

    /// <summary>
    /// Gets the bump texture the material references to displace geometry at render time.
    /// </summary>
    public GltfMaterialTexture BumpTexture { get; set; }

    /// <summary>
    /// Gets the type of bump map used, whether Normal or Height.
    /// </summary>
    public int BumpMapType { get; set; }

    /// <summary>
    /// Gets the metallicness (or lack of non-metallicness) of the material.
    /// </summary>
    public float Metallic { get; set; } = MaterialDefaults.Metallic;

    /// <summary>
    /// Gets the surface specularity of the material.
    /// </summary>
    public float Specular { get; set; } = MaterialDefaults.Specular;

    /// <summary>
    /// Gets the amount of surface roughness.
    /// </summary>
    public float Roughness { get; set; }

    /// <summary>
    /// Gets roughness texture associated with the material.
    /// </summary>
    public GltfMaterialTexture RoughnessTexture { get; set; }

    /// <summary>
    /// Gets how much the image has transparency.
    /// </summary>
    public float ImageFade { get; set; } = 1;

    /// <summary>
    /// Gets the level to which the light refraction between two offers is simulated.
    /// </summary>
    public float RefractiveIndex { get; set; } = 1.5f;

    /// <summary>
    /// Gets the parameters for grass.
    /// </summary>
    public GltfGrassParams GrassParams { get; set; }

    /// <summary>
    /// Gets the parameters for water.
    /// </summary>
    public GltfWaterParams WaterParams { get; set; }

    /// <summary>
    /// Create a new Gltf Material
    /// </summary>
    public GltfMaterial()
    {
      // Four components so Opacity can read index 3; all start at zero, so a new material reports
      // opacity 0 until the array is filled. Assigning a shorter array makes Opacity throw
      // IndexOutOfRangeException, while assigning null makes it return 0.
      AlbedoColor = new float [ 4 ];

      // All four tint components start at 1.
      TintColor = new float []{ 1f, 1f , 1f, 1f };

      // Three components, all starting at zero, independent of EmissiveStrength.
      EmissiveColor = new float [ 3 ];
    }

    /// <summary>
    /// Gets active material slots.
    /// </summary>
    /// <returns>Material slots with active textures.</returns>
    public IList<GltfMaterialTexture> GetActiveTextureSlots()
    {
      // Null slots and slots whose IsActive is false are dropped while the order albedo, mask,
      // bump, roughness is kept, so with only bump and albedo active the result is [albedo, bump].
      return new[]
      {
        AlbedoTexture,
        MaskTexture,
        BumpTexture,
        RoughnessTexture
      }.Where(slot => slot?.IsActive ?? false).ToList();
    }

    /// <summary>
    /// Gets texture file paths from active material slots.
    /// </summary>
    /// <returns>Texture file paths.</returns>
    public IList<string> GetTextureFiles()
    {
      // Two active slots naming the same file yield a single entry, so a shared albedo and mask
      // image is listed once.
      var textureFiles = GetActiveTextureSlots().Select(slot => slot.Filename);

      return textureFiles.Distinct().ToList();
    }
  }
}
