/*
 * Turns a material asset's properties into renderer material parameters, mainly for water.
 * ApplyWaterMaterial reads a water preset from the asset, treating a missing value as Calm, and
 * picks base WaterParams from it. It colours them through ApplyWaterColor, which first applies a
 * preset or custom tint (ReadWaterTint) and then an optional user colour override
 * (ReadColorOverride). Finally it reads a wave height for non-Calm presets and stores the result
 * with material type 2. Each colour step reads the preset key again on its own, so they share no
 * state beyond the ref colour channels passed between them.
 */
namespace MaterialConversion
{
    using Autodesk.Revit.DB;
    using Eltador.RendererApi;
    using GlmSharp;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.InteropServices;

    public partial class MaterialConverter
    {
        private enum ExposureMode
        {
            Manual,
            Automatic
        }

        private enum BumpSource
        {
            None = 0,
            Linear = 1,
            Custom = 2
        }

        private enum TextureFilter
        {
            Off = 0,
            On = 1,
            Auto = 2
        }

        private enum BumpKind
        {
            None,
            Gaussian,
            Bokeh,
            Custom
        }

        private enum AntialiasingMode
        {
            None = 0,
            Fast = 1,
            Custom = 2
        }

        private enum ProjectionMode
        {
            Perspective,
            Orthographic,
            Panoramic,
            Fisheye
        }

        private enum ExposureCurve
        {
            Linear,
            Logarithmic,
            Reinhard,
            Custom
        }

        private enum RoughnessLevel
        {
            Off = 0,
            Low = 1,
            High = 2,
            Ultra = 3
        }

        private enum RoughnessSetting
        {
            Polished,
            Satin,
            Rough
        }

        private enum NormalMapType
        {
            None,
            Environment,
            Custom
        }

        private enum ShadingMode
        {
            None = 0,
            Flat = 1,
            Smooth = 2
        }


        private enum BumpMode2
        {
            None,
            Low,
            Medium,
            High,
            Custom
        }

        private enum LightingToggle
        {
            Off = 0,
            On = 1
        }

        private enum RoughnessSource2
        {
            Satin,
            Rough,
            Matte
        }

        private enum RoughnessSource
        {
            Disabled,
            Enabled
        }
        private enum ColorPreset
        {
            Off,
            Simple,
            Physical,
            Hosek,
            Preetham,
            Custom,
            Nishita,
            Bruneton
        }

        /// <summary>
        /// Cool through Haze map to fixed RGB triples in GetPresetColor, while Custom makes
        /// ReadWaterTint read an explicit colour property instead.
        /// </summary>
        private enum SkyColorPreset
        {
            Cool,
            Teal,
            Sunset,
            White,
            Pale,
            Mist,
            Haze,
            Custom
        }

        private enum ColorSpace
        {
            Linear = 0,
            Srgb = 1,
            Aces = 2
        }

        private enum WaterSurfaceType
        {
            Calm,
            Ripple,
            Wave,
            Choppy,
            Storm,
            Foam
        }

        /// <summary>
        /// All callers here treat a missing value as Calm, so Default is only seen when the asset
        /// names it explicitly.
        /// </summary>
        private enum WaterPreset
        {
            Default,
            Calm,
            Ocean,
            Lake,
            River
        }

        /// <summary>
        /// Converted to a numeric roughness by LevelToValue.
        /// </summary>
        private enum RoughnessPreset
        {
            Polished,
            Satin,
            Rough,
            Matte
        }

        private enum BumpMode
        {
            None,
            Low,
            Medium,
            High,
            Custom
        }

        private enum MaterialKind
        {
            Disabled = 0,
            Enabled = 1
        }

        private enum LightSource
        {
            Sun,
            Sky,
            Artificial
        }

        private enum SurfaceFinish
        {
            Default,
            Sunrise,
            Manual,
            Night,
            Noon
        }

        private enum ReflectionMode
        {
            Off,
            Blurred,
            Sharp
        }

        /// <summary>
        /// Common signature for material appliers; ApplyStandardMaterial and ApplyWaterMaterial
        /// both match it, so either can be stored in a DetectionRule.
        /// </summary>
        private delegate void MaterialApplier(Document document,
            ElementSource asset,
            ref MaterialParameter material,
            ref TextureParams textures);

        /// <summary>
        /// Pairs an applier with the name of the asset property whose presence is meant to select
        /// it; both values are fixed at construction.
        /// </summary>
        private class DetectionRule
        {
            private readonly MaterialApplier parser;
            private readonly string detectingProperty;

            public DetectionRule(
                MaterialApplier parser,
                string detectingProperty)
            {
                this.parser = parser;
                this.detectingProperty = detectingProperty;
            }


            public MaterialApplier Parser
            {
                get { return parser; }
            }

            public string DetectingProperty
            {
                get { return detectingProperty; }
            }
        }

        private enum GlassKind
        {
            Clear,
            Cloudy,
            Overcast,
            Rain,
            Snow,
            Fog,
            Custom
        }


        /// <summary>
        /// Auto layout lets the runtime arrange the struct; its one field is the exponent
        /// ApplyGamma inverts.
        /// </summary>
        [StructLayout(LayoutKind.Auto)]
        private struct ColorScaler
        {
            public float Exponent;
        }

        

        private sealed class AssetNameFilter
        {
            public string AssetName;
            

            /// <summary>
            /// Compares with string ==, an ordinal, case-sensitive match on the asset property's
            /// name.
            /// </summary>
            internal bool MatchesAssetName(ElementSource node)
            {
                return ((AssetProperty)node).Name == AssetName;
            }
        }

        

        /// <summary>
        /// Maps a preset to roughness on a 0 to 1 scale, e.g. Satin gives 0.3; null input or an
        /// undefined enum value gives null, so callers can keep their own default.
        /// </summary>
        private static float? LevelToValue(RoughnessPreset? level)
        {
            if (level.HasValue)
            {
                switch (level.GetValueOrDefault())
                {
                    case RoughnessPreset.Polished:
                        return (float?) 0.0f;
                    case RoughnessPreset.Satin:
                        return (float?) 0.3f;
                    case RoughnessPreset.Rough:
                        return (float?) 0.8f;
                    case RoughnessPreset.Matte:
                        return (float?) 1;
                    default:
                        return default(float?);
                }
            }
            return default(float?);
        }

        
        private void ApplyStandardMaterial(Document document,
            ElementSource asset,
            ref MaterialParameter material,
            ref TextureParams textures)
        {
            var colorKey = StringResources.ReadString(13650);
            // Roughness is fixed at 0.7 before any asset property is read.
            material.roughness = 0.7f;
            // On success the colour is written straight into the material's diffuse channels
            // through the ref arguments.
            bool hasColor = TryGetColor(
                ((ElementAccessor) asset)[colorKey],
                ref material.diffuseColorR,
                ref material.diffuseColorG,
                ref material.diffuseColorB);
            WaterSurfaceType? surfaceType = GetEnumParameter<WaterSurfaceType>(
                    ((ElementAccessor) asset)[
                        StringResources.ReadString(13681)]);
            var colorSpace = GetEnumParameter<ColorSpace>(
                    ((ElementAccessor) asset)[
                        StringResources.ReadString(13714)]);
            ApplyColorTint(asset, ref material);
        }

        private void ApplyWaterMaterial(
            Document document,
            ElementSource asset,
            ref MaterialParameter material,
            ref TextureParams textures)
        {
            // A missing preset falls back to Calm, not Default, so the two take different branches
            // below.
            WaterPreset preset =
                GetEnumParameter<WaterPreset>(
                    ((ElementAccessor) asset)[
                        StringResources.ReadString(13757)]) ??
                WaterPreset.Calm;
            WaterParams w;
            // Lake and River share parameters; Default reaches the default branch and gets
            // unmodified Pool values, while Calm gets Pool with wave height and scale lowered to
            // 0.1.
            switch (preset)
            {
                

                case WaterPreset.Lake:
                case WaterPreset.River:
                    w = WaterParams.Lake;
                    break;
                case WaterPreset.Ocean:
                    w = WaterParams.Ocean;
                    break;
                case WaterPreset.Calm:
                    w = WaterParams.Pool;
                    w.WaveHeight = 0.1f;
                    w.WaveScale = 0.1f;
                    break;
                default:
                    w = WaterParams.Pool;
                    break;
            }

            // Colour is settled before wave height so it is independent of the wave branch below.
            ApplyWaterColor(asset, ref w);
            // Calm keeps its fixed 0.1 wave height even if the asset supplies one.
            if (preset != WaterPreset.Calm)
            {
                float? waveHeight =
                    GetFloatParameter(
                        ((ElementAccessor) asset)[
                            StringResources.ReadString(13778)]);
                if (waveHeight.HasValue)
                {
                    // The asset value is scaled down by 5 and caustics grow with it; e.g. 2.5
                    // gives WaveHeight 0.5 and CausticsIntensity 0.15 + 0.8 × 0.5 = 0.55.
                    w.WaveHeight = waveHeight.Value / 5f;
                    w.CausticsIntensity = 0.15f + 0.8f * w.WaveHeight;
                }
            }

            material.materialType = 2ul;
            material.waterParams = w;
        }

        private void ApplyWaterColor(ElementSource asset, ref WaterParams water)
        {
            // Tint runs first so the override step can either replace it or combine with it.
            ReadWaterTint(asset, ref water.WaterColorR, ref water.WaterColorG, ref water.WaterColorB);
            ReadColorOverride(asset, ref water.WaterColorR, ref water.WaterColorG, ref water.WaterColorB);
        }

        private void ReadWaterTint(ElementSource asset, ref float red, ref float green, ref float blue)
        {
            // Stays null for Default and Calm, so for them the fallback below uses the water
            // preset's colour.
            SkyColorPreset? tintPreset = null;

            WaterPreset preset =
                GetEnumParameter<WaterPreset>(
                    ((ElementAccessor) asset)[
                        StringResources.ReadString(13757)]) ??
                WaterPreset.Calm;
            
            if (preset != WaterPreset.Default &&
                preset != WaterPreset.Calm
            )
            {
                tintPreset = GetEnumParameter<SkyColorPreset>(
                        ((ElementAccessor)asset)[
                            StringResources.ReadString(13813)]);
                // A Custom tint with a readable colour writes it directly and skips the preset
                // lookup; if that colour cannot be read, Custom yields no preset colour and the
                // fallback below applies.
                if (tintPreset == SkyColorPreset.Custom &&
                    TryGetColor(
                        ((ElementAccessor) asset)[StringResources.ReadString(13848)],
                        ref red,
                        ref green,
                        ref blue
                    ))
                {
                    return;
                }
            }

            // For Ocean with a Teal tint this gives (0.75, 1, 0.82); for Ocean with no tint both
            // lookups are null and the channels keep the values from WaterParams.Ocean.
            GlmSharp.vec3? color =
                GetPresetColor(tintPreset) ??
                GetPresetColor(preset);

            if (color.HasValue)
            {
                red = color.Value.r;
                green = color.Value.g;
                blue = color.Value.b;
            }
        }

        private void ReadColorOverride(ElementSource asset, ref float red, ref float green, ref float blue)
        {
            // Only an explicit true enables the override; false or an absent flag leaves the
            // colour untouched.
            var overrideEnabled = GetBoolParameter(((ElementAccessor)asset)[
                    StringResources.ReadString(8227)]) == true;

            if (!overrideEnabled) return;
            var color = vec3.Zero;

            // An enabled override whose colour cannot be read also leaves the channels unchanged.
            if (!TryGetColor(((ElementAccessor) asset)[
                    StringResources.ReadString(8264)],
                ref color
            ))
            {
                return;
            }

            
            var preset =
                GetEnumParameter<WaterPreset>(
                    ((ElementAccessor)asset)[
                        StringResources.ReadString(13757)]) ??
                WaterPreset.Calm;

            // For Default and Calm the override colour replaces the white preset tint outright.
            if (preset == WaterPreset.Default ||
                preset == WaterPreset.Calm
                )
            {
                red = color.r;
                green = color.g;
                blue = color.b;
                return;
            }


            // For other presets the override is combined with the tint already in the channels
            // instead of replacing it.
            MultiplyByColor(
                color,
                ref red,
                ref green,
                ref blue);
        }

        /// <summary>
        /// Returns null for a null preset and for Custom, which signals callers to fall back.
        /// </summary>
        private static GlmSharp.vec3? GetPresetColor(SkyColorPreset? preset)
        {
            if (preset.HasValue)
            {
                
                switch (preset.GetValueOrDefault())
                {
                    case SkyColorPreset.Cool:
                        return (GlmSharp.vec3?) new GlmSharp.vec3(0.9f, 1.0f, 0.98f);
                    case SkyColorPreset.Teal:
                        return (GlmSharp.vec3?) new GlmSharp.vec3(0.75f, 1f, 0.82f);
                    case SkyColorPreset.Sunset:
                        return (GlmSharp.vec3?) new GlmSharp.vec3(1f, 0.59f, 0.27f);
                    case SkyColorPreset.White:
                        return (GlmSharp.vec3?) new GlmSharp.vec3(1f, 1f, 1f);
                    case SkyColorPreset.Pale:
                        return (GlmSharp.vec3?) new GlmSharp.vec3(0.8f, 1f, 0.95f);
                    case SkyColorPreset.Mist:
                        return (GlmSharp.vec3?) new GlmSharp.vec3(0.8f, 1f, 0.95f);
                    case SkyColorPreset.Haze:
                        return (GlmSharp.vec3?) new GlmSharp.vec3(0.81f, 1f, 0.92f);
                    default:
                        return default(GlmSharp.vec3?);
                }
            }
            return default(GlmSharp.vec3?);
        }

        /// <summary>
        /// Only Default and Calm have a preset colour, white; every other water preset returns null
        /// and relies on WaterParams or the tint.
        /// </summary>
        private static GlmSharp.vec3? GetPresetColor(WaterPreset preset)
        {
            switch (preset)
            {
                    case WaterPreset.Default:
                    case WaterPreset.Calm:
                        return GetPresetColor(SkyColorPreset.White);
                    default:
                        return default(GlmSharp.vec3?);
            }
        }

        

        /// <summary>
        /// Raises the value to 1/Exponent and clamps to 0 to 1; e.g. 0.25 with exponent 2 gives
        /// about 0.5. The 0.0001 offset keeps a zero input from being raised as exactly zero.
        /// </summary>
        private static float ApplyGamma(float value,
            ref ColorScaler scaler)
        {
            var result = Math.Pow(value + 0.0001, 1 / scaler.Exponent);
            return Math.Min(1f, Math.Max(0f, (float) result));
        }
    }
}
