/*
 * Holds serializable material data for texture maps and surface settings. ArchicadTexture
 * describes one image map by path, brightness, inversion, width, height and rotation, and checks
 * whether the map's file type suits a native material. EltadorMaterialData groups four such maps
 * (diffuse, bump, roughness, mask) with numeric and color settings for emission, glass, water,
 * wind and grass.
 */
using Eltador.Archicad.Plugin.Models;
using Eltador.Materials;
using System;
using System.IO;
using System.Windows.Media;

namespace Eltador.Archicad.Plugin.CustomMaterials
{
    [Serializable]
    public class ArchicadTexture
    {
        /// <summary>
        /// This leaves Filepath null and Width, Height and Brightness at zero, so use Default when
        /// unit values are wanted.
        /// </summary>
        public ArchicadTexture()
        {
        }

        /// <summary>
        /// Each access builds a new instance, so a caller can change the result without affecting
        /// other callers.
        /// </summary>
        public static ArchicadTexture Default => new ArchicadTexture
        {
            Brightness = 1.0,
            IsInverted = false,
            Filepath = "",
            Height = 1.0,
            Width = 1.0,
            Rotation = 0.0,
            UseExplicitTransformation = false
        };

        /// <summary>
        /// Returns false only when the extension contains "svg", matched ignoring case, so
        /// ".SVG" also counts as incompatible. A null Filepath gives a null extension and throws, so
        /// Filepath must be set first. An empty path gives an empty extension and counts as
        /// compatible.
        /// </summary>
        public bool IsCompatibleWithNativeMaterial => Path.GetExtension(Filepath).IndexOf("svg", StringComparison.OrdinalIgnoreCase) < 0;

        #region DATA
        /// <summary>
        /// A new instance from the constructor leaves this null, and IsCompatibleWithNativeMaterial
        /// then throws, while Default sets it to empty.
        /// </summary>
        public string Filepath { get; set; }

        public double Brightness { get; set; }

        public bool IsInverted { get; set; }

        public bool UseExplicitTransformation { get; set; }

        public double Width { get; set; }

        public double Height { get; set; }

        public double Rotation { get; set; }
        #endregion
    }

    [Serializable]
    public class EltadorMaterialData
    {
        /// <summary>
        /// All four texture properties start null, so code reading them must check for null or
        /// assign them first, for example with ArchicadTexture.Default.
        /// </summary>
        public EltadorMaterialData()
        {
        }

        public EltadorMaterialType Type { get; set; }

        public bool DoubleSided { get; set; }

        public ArchicadTexture DiffuseTexture { get; set; }

        public double ImageFade { get; set; }

        public ArchicadTexture BumpTexture { get; set; }

        public double BumpAmount { get; set; }

        public double NormalMapIntensity { get; set; }

        public BumpMapType BumpMapType { get; set; }

        public Color EmissiveColor { get; set; }

        public double EmissiveStrength { get; set; }

        public ArchicadTexture RoughnessTexture { get; set; }

        public double Roughness { get; set; }

        public double Metallic { get; set; }

        public ArchicadTexture MaskTexture { get; set; }

        public Color TintColor { get; set; }

        public double IndexOfRefraction { get; set; }

        public bool IsSolidGlass { get; set; }

        public Color WaterColor { get; set; }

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
