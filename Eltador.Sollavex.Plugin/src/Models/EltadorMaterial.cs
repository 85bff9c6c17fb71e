/*
 * Every colour here is a plain dvec3, so unlike IntermediateMaterial this type cannot hold a
 * per-object colour; ConvertToEltadorMaterial resolves such colours before filling it.
 */
using Eltador.Materials;
using Eltador.RendererApi;
using GlmSharp;

namespace Eltador.Sollavex.Plugin.Models
{
    /// <summary>
    /// The Eltador material data the host stores attached to one of its materials, with its
    /// texture images.
    /// </summary>
    public class EltadorMaterial
    {
        public EltadorMaterialType Type { get; set; }
        public bool IsDoubleSided { get; set; }

        /// <summary>
        /// Each texture channel pairs a texture with its own TextureParameters, next to the values
        /// that channel uses.
        /// </summary>
        public FileContentTexture DiffuseTexture { get; set; }
        public TextureParameters DiffuseTextureParameters { get; set; }
        public dvec3 DiffuseColor { get; set; }
        public double ImageFade { get; set; }
        public string VideoFilePath { get; set; }

        public FileContentTexture BumpTexture { get; set; }
        public TextureParameters BumpTextureParameters { get; set; }
        public double BumpAmount { get; set; }
        public double NormalMapIntensity { get; set; }
        public BumpMapKind BumpMapType { get; set; }

        public dvec3 EmissiveColor { get; set; }
        public double EmissiveStrength { get; set; }

        public FileContentTexture RoughnessTexture { get; set; }
        public TextureParameters RoughnessTextureParameters { get; set; }
        public double Roughness { get; set; }
        public double Metallic { get; set; }
        public double Specular { get; set; }

        public FileContentTexture MaskTexture { get; set; }
        public TextureParameters MaskTextureParameters { get; set; }
        public dvec3 TintColor { get; set; }
        public double Opacity { get; set; }
        public double IndexOfRefraction { get; set; }
        public bool IsSolidGlass { get; set; }

        /// <summary>
        /// The water, wind, wave and caustics settings are single-precision floats, unlike the
        /// other numeric settings, and are copied as such by the conversions.
        /// </summary>
        public dvec3 WaterColor { get; set; }
        public bool OverrideWindSettings { get; set; }
        public float WindIntensity { get; set; }
        public float WindDirectionAngle { get; set; }
        public float WaveHeight { get; set; }
        public float WaveScale { get; set; }
        public float CausticsIntensity { get; set; }

        public double GrassHeight { get; set; }
        public double GrassHeightVariation { get; set; }
    }
}
