/*
 * Holds the JSON key names for the custom material and buffer extensions and for
 * KHR_texture_transform. These keys are used to read and write the extension objects on glTF
 * materials and texture info objects.
 */
namespace Eltador.AssetEditing.Gltf;

public static class GltfExtensionFields
{
   /// <summary>
   /// This name is added to extensionsUsed by ValidateExtensionEntry and keys the extension object
   /// on every material and texture info object.
   /// </summary>
   public const string MaterialExtension = "ENS_material";

   public const string MaterialType = "materialType";
   public const string AlbedoColor = "albedoColor";
   public const string ImageFade = "imageFade";
   public const string MaskTexture = "maskTexture";
   public const string TintColor = "tintColor";
   public const string IsSolidGlass = "isSolidGlass";
   public const string Frosted = "frosted";
   /// <summary>
   /// BumMapType and BumAmount hold the keys bumpMapType and bumpAmount.
   /// </summary>
   public const string BumMapType = "bumpMapType";
   public const string BumAmount = "bumpAmount";
   public const string HeightTexture = "heightTexture";
   public const string RoughnessTexture = "roughnessTexture";
   public const string Specular = "specular";
   public const string IndexOfRefraction = "indexOfRefraction";
   public const string EmissiveStrength = "emissiveStrength";

   public const string GrassParams = "grassParams";
   public const string GrassTextureType = "grassTextureType";
   public const string GrassHeight = "grassHeight";
   public const string GrassHeightVariation = "grassHeightVariation";

   public const string WaterParams = "waterParams";
   public const string CausticsIntensity = "causticsIntensity";
   public const string OverrideWindSettings = "overrideWindSettings";
   public const string WaterColor = "waterColor";
   public const string WindDirection = "windDirection";
   public const string WaveHeight = "waveHeight";
   public const string WaveScale = "waveScale";

   /// <summary>
   /// Name and keys of the custom buffer extension.
   /// </summary>
   public const string BufferExtension = "ENS_buffer";
   public const string DecodedByteLength = "decodedByteLength";
   public const string Iv = "iv";

   /// <summary>
   /// Only the scale and rotation keys of this Khronos extension are defined here, so exported
   /// transforms carry no offset.
   /// </summary>
   public const string KhronosTextureTransformExtension = "KHR_texture_transform";
   public const string KhronosTextureTransformationScale = "scale";
   public const string KhronosTextureTransformationRotation = "rotation";

   /// <summary>
   /// Written inside the material extension of each texture info object.
   /// </summary>
   public const string TextureIsInverted = "isInverted";
   public const string TextureBrightness = "brightness";
}
