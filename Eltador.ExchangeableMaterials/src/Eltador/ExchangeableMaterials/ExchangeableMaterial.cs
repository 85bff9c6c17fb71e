/*
 * Plain property bag describing one material's surface settings, written to and read from indented
 * JSON by ExchangeableMaterialSerializer under the property names shown here; its four texture
 * slots hold ExchangeableMaterialTexture objects that the packer collects and renames.
 */
using System;

namespace Eltador.FileFormats.ExchangeableMaterials
{
  [Serializable]
  public class ExchangeableMaterial
  {
    public ExchangeableMaterial() { }

    public String Name { get; set; }

    public Int32 Version { get; set; }

    public ExchangeableMaterialType Type { get; set; }

    public Boolean DoubleSided { get; set; }

    public Single[] DiffuseColor { get; set; }

    public ExchangeableMaterialTexture DiffuseTexture { get; set; }

    public Single ImageFade { get; set; }

    public ExchangeableMaterialTexture MaskTexture { get; set; }

    public Single[] TintColor { get; set; }

    /// <summary>
    /// Starts at 1 so JSON without an Opacity key loads as fully opaque; the Transmission key found
    /// in older files is renamed to this on load.
    /// </summary>
    public Single Opacity { get; set; } = 1f;

    public Boolean IsSolidGlass { get; set; }

    public Single[] EmissiveColor { get; set; }

    public Single EmissiveStrength { get; set; }

    public ExchangeableMaterialTexture BumpTexture { get; set; }

    public Single BumpAmount { get; set; }

    public ExchangeableBumpMapKind BumpMapType { get; set; }

    public Single Roughness { get; set; }

    public ExchangeableMaterialTexture RoughnessTexture { get; set; }

    public Single Metallic { get; set; }

    public Single Specular { get; set; }

    public Single Refraction { get; set; }

    public ExchangeableGrassParameters GrassParameters { get; set; }

    public ExchangeableWaterParameters WaterParameters { get; set; }
  }
}
