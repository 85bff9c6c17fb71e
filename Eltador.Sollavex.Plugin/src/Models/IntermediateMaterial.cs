/*
 * Textures live beside this class on IntermediateFileContentMaterial, which wraps it as Data.
 */
using Eltador.Cad.Materials;
using Eltador.Materials;
using Eltador.RendererApi;

namespace Eltador.Sollavex.Plugin.Models
{
    /// <summary>
    /// The material values every conversion passes through (host shaders, attached Eltador data,
    /// render queue materials and shared CAD materials), without its textures.
    /// </summary>
    public class IntermediateMaterial
    {
        /// <summary>
        /// Set from the caller in ConvertToIntermediateFileContentMaterial, because the attached
        /// Eltador data carries no name.
        /// </summary>
        public string Name { get; set; }
        public EltadorMaterialType Type { get; set; }
        public bool IsDoubleSided { get; set; }

        /// <summary>
        /// Diffuse, tint and water colours are ColorSource values, so they can be explicit or
        /// per-object; converters resolve them with ToExplicitOrDefault wherever the target needs a
        /// fixed colour.
        /// </summary>
        public ColorSource DiffuseColor { get; set; }
        public TextureParameters DiffuseTextureParameters { get; set; }
        public double ImageFade { get; set; }
        public string VideoFilePath { get; set; }

        public TextureParameters BumpTextureParameters { get; set; }
        public double BumpAmount { get; set; }
        public double NormalMapIntensity { get; set; }
        public BumpMapKind BumpMapType { get; set; }

        /// <summary>
        /// The emissive colour is always an ExplicitColor, so a per-object emissive colour cannot
        /// be expressed.
        /// </summary>
        public ExplicitColor EmissiveColor { get; set; }
        public double EmissiveStrength { get; set; }

        public TextureParameters RoughnessTextureParameters { get; set; }
        public double Roughness { get; set; }
        public double Metallic { get; set; }
        public double Specular { get; set; }

        public TextureParameters MaskTextureParameters { get; set; }
        public ColorSource TintColor { get; set; }
        public double Opacity { get; set; }
        public double IndexOfRefraction { get; set; }
        public bool IsSolidGlass { get; set; }

        public ColorSource WaterColor { get; set; }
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
