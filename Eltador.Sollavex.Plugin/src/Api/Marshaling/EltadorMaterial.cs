/*
 * Flattens a material model into an interop struct and rebuilds the model from it. The constructor
 * converts colours to byte Color values, texture settings to TextureParameters and the video path
 * to a WStringView. The texture images themselves are not stored here; they travel separately in
 * MaterialAttachedImages, which Unmarshal takes alongside a material name. Scalar fields are
 * copied unchanged in both directions.
 */
using System.Runtime.InteropServices;
using Eltador.Materials;
using Eltador.RendererApi;

namespace Eltador.Sollavex.Plugin.Api.Marshaling
{
    /// <summary>
    /// Field order and types define the sequential layout used when marshaling, so adding, removing
    /// or reordering fields changes what the other side reads.
    /// </summary>
    public readonly struct EltadorMaterial
    {
        public readonly EltadorMaterialType Type;
        /// <summary>
        /// Marshaled as a one-byte bool, as are the other I1 flags below.
        /// </summary>
        [MarshalAs(UnmanagedType.I1)]
        public readonly bool IsDoubleSided;

        public readonly TextureParameters DiffuseTextureParameters;
        /// <summary>
        /// Colours pass through the byte Color, so a component of 0.3 becomes 76 and comes back as
        /// 76/255, about 0.298; alpha is not kept.
        /// </summary>
        public readonly Color DiffuseColor;
        public readonly double ImageFade;
        public readonly WStringView VideoFilePath;

        public readonly TextureParameters BumpTextureParameters;
        public readonly double BumpAmount;
        public readonly double NormalMapIntensity;
        public readonly BumpMapKind BumpMapType;

        public readonly Color EmissiveColor;
        public readonly double EmissiveStrength;

        public readonly TextureParameters RoughnessTextureParameters;
        public readonly double Roughness;
        public readonly double Metallic;
        public readonly double Specular;

        public readonly TextureParameters MaskTextureParameters;
        public readonly Color TintColor;
        public readonly double Opacity;
        public readonly double IndexOfRefraction;
        [MarshalAs(UnmanagedType.I1)]
        public readonly bool IsSolidGlass;
        public readonly Color WaterColor;
        [MarshalAs(UnmanagedType.I1)]
        public readonly bool OverrideWindSettings;
        /// <summary>
        /// The wind and wave values are float while the other numeric fields are double, and the
        /// layout depends on each field keeping its declared width.
        /// </summary>
        public readonly float WindIntensity;
        public readonly float WindDirectionAngle;
        public readonly float WaveHeight;
        public readonly float WaveScale;
        public readonly float CausticsIntensity;

        public readonly double GrassHeight;
        public readonly double GrassHeightVariation;

        /// <summary>
        /// Every field is filled from the model; the texture images are left out and go through a
        /// MaterialAttachedImages built from the same model.
        /// </summary>
        public EltadorMaterial(Models.EltadorMaterial mat)
        {
            Type = mat.Type;
            IsDoubleSided = mat.IsDoubleSided;
            // Each of the four texture slots has its own TextureParameters, converted separately
            // in both directions.
            DiffuseTextureParameters = new TextureParameters(mat.DiffuseTextureParameters);
            DiffuseColor = new Color(mat.DiffuseColor);
            ImageFade = mat.ImageFade;
            VideoFilePath = new WStringView(mat.VideoFilePath);

            BumpTextureParameters = new TextureParameters(mat.BumpTextureParameters);
            BumpAmount = mat.BumpAmount;
            NormalMapIntensity = mat.NormalMapIntensity;
            BumpMapType = mat.BumpMapType;

            EmissiveColor = new Color(mat.EmissiveColor);
            EmissiveStrength = mat.EmissiveStrength;

            RoughnessTextureParameters = new TextureParameters(mat.RoughnessTextureParameters);
            Roughness = mat.Roughness;
            Metallic = mat.Metallic;
            Specular = mat.Specular;

            MaskTextureParameters = new TextureParameters(mat.MaskTextureParameters);
            TintColor = new Color(mat.TintColor);
            Opacity = mat.Opacity;
            IndexOfRefraction = mat.IndexOfRefraction;
            IsSolidGlass = mat.IsSolidGlass;

            WaterColor = new Color(mat.WaterColor);
            OverrideWindSettings = mat.OverrideWindSettings;
            WindIntensity = mat.WindIntensity;
            WindDirectionAngle = mat.WindDirectionAngle;
            WaveHeight = mat.WaveHeight;
            WaveScale = mat.WaveScale;
            CausticsIntensity = mat.CausticsIntensity;

            GrassHeight = mat.GrassHeight;
            GrassHeightVariation = mat.GrassHeightVariation;
        }

        /// <summary>
        /// Each texture image is named from materialName plus a suffix, so a material named Oak
        /// gives Oak_Diffuse, Oak_Bump, Oak_Roughness and Oak_Mask. Each image's parameters come
        /// from this struct, while the image itself comes from images.
        /// </summary>
        public Models.EltadorMaterial Unmarshal(string materialName, MaterialAttachedImages images)
        {
            // Colours are converted back to dvec3 here, with the precision loss noted on
            // DiffuseColor.
            return new Models.EltadorMaterial
            {
                Type = Type,
                IsDoubleSided = IsDoubleSided,
                DiffuseTexture = images.DiffuseTexture.Unmarshal($"{materialName}_Diffuse"),
                DiffuseTextureParameters = DiffuseTextureParameters.Unmarshal(),
                DiffuseColor = DiffuseColor.Unmarshal(),
                ImageFade = ImageFade,
                VideoFilePath = VideoFilePath.Data,

                BumpTexture = images.BumpTexture.Unmarshal($"{materialName}_Bump"),
                BumpTextureParameters = BumpTextureParameters.Unmarshal(),
                BumpAmount = BumpAmount,
                NormalMapIntensity = NormalMapIntensity,
                BumpMapType = BumpMapType,

                EmissiveColor = EmissiveColor.Unmarshal(),
                EmissiveStrength = EmissiveStrength,

                RoughnessTexture = images.RoughnessTexture.Unmarshal($"{materialName}_Roughness"),
                RoughnessTextureParameters = RoughnessTextureParameters.Unmarshal(),
                Roughness = Roughness,
                Metallic = Metallic,
                Specular = Specular,

                MaskTexture = images.MaskTexture.Unmarshal($"{materialName}_Mask"),
                MaskTextureParameters = MaskTextureParameters.Unmarshal(),
                TintColor = TintColor.Unmarshal(),
                Opacity = Opacity,
                IndexOfRefraction = IndexOfRefraction,
                IsSolidGlass = IsSolidGlass,
                WaterColor = WaterColor.Unmarshal(),
                OverrideWindSettings = OverrideWindSettings,
                WindIntensity = WindIntensity,
                WindDirectionAngle = WindDirectionAngle,
                WaveHeight = WaveHeight,
                WaveScale = WaveScale,
                CausticsIntensity = CausticsIntensity,
                GrassHeight = GrassHeight,
                GrassHeightVariation = GrassHeightVariation
            };
        }
    }
}
