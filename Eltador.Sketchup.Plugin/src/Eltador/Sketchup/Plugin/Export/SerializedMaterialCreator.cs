/*
 * Converts a CAD Material into a SerializedMaterial for export, and also reports the thumbnail
 * source of any video texture it meets. CreateSerializedMaterial builds a fresh
 * SingleMaterialCreator on each call, so no state carries over from one material to the next.
 * Apply dispatches on the material's concrete type, sets the type tag, then passes each settings
 * group to an overload that overwrites only the fields it knows about. Every other field keeps the
 * default seeded in the Material initializer. Textures go through CreateTexture, which turns video
 * textures into image textures. Without an explicit transformation, a texture borrows its size and
 * rotation from the diffuse texture already stored, so albedo must be applied before the other
 * groups.
 */
using System;
using Eltador.Cad.Materials;
using Eltador.Materials;
using Eltador.Materials.Textures;

namespace Eltador.Sketchup.Plugin.Export
{
    public class SerializedMaterialCreator
    {
        /// <summary>
        /// Returns the filled material and the thumbnail source of the last video texture
        /// converted, or null when there was none. A material type that matches no case comes back
        /// with the default field values and no Type assigned by this code.
        /// </summary>
        public (SerializedMaterial, TextureSource) CreateSerializedMaterial (Material material)
        {
            var creator = new SingleMaterialCreator();
            creator.Apply (material);
            return (creator.Material, creator.VideoThumbnailSource);
        }

        /// <summary>
        /// Holds the conversion state for one material. The Material instance is mutated step by
        /// step by the Apply overloads and is never reset.
        /// </summary>
        private class SingleMaterialCreator
        {
            /// <summary>
            /// Starting values that any field left unwritten keeps. For example, a texture-based
            /// roughness sets RoughnessTexture but leaves Roughness at 0.9.
            /// </summary>
            public SerializedMaterial Material { get; } = new SerializedMaterial ()
            {
                Opacity = 1.0,
                DiffuseColor = SerializedColor.FromDvec3 (MaterialConstants.AlbedoColorFallback),
                TintColor = SerializedColor.FromDvec3 (MaterialConstants.TintColorFallback),
                Roughness = 0.9,
                Specular = 0.5,
                ImageFade = 1.0,
            };

            /// <summary>
            /// Overwritten by each video texture that CreateTexture converts, so with several
            /// videos only the last one's thumbnail survives.
            /// </summary>
            public TextureSource VideoThumbnailSource { get; private set; }

            public void Apply (Material material)
            {
                // Groups are applied in a fixed order with albedo first, because later texture
                // conversions read Material.DiffuseTexture for their size and rotation. Which
                // reflection overload runs is decided by the compile-time type of each Reflection
                // property.
                switch (material)
                {
                    case CarpetMaterial carpetMaterial:
                        Material.Type = SerializedMaterialType.CARPET;
                        Apply (carpetMaterial.Albedo);
                        Apply (carpetMaterial.Height);
                        Apply (carpetMaterial.Reflection);
                        Apply (carpetMaterial.Straw);
                        break;

                    case ClearcoatMaterial clearCoatMaterial:
                        Material.Type = SerializedMaterialType.CLEARCOAT;
                        Apply (clearCoatMaterial.Albedo);
                        Apply (clearCoatMaterial.Height);
                        Apply (clearCoatMaterial.Reflection);
                        break;

                    case DefaultMaterial defaultMaterial:
                        Material.Type = SerializedMaterialType.GENERIC;
                        Apply (defaultMaterial.Albedo);
                        Apply (defaultMaterial.Height);
                        Apply (defaultMaterial.Reflection);
                        Apply (defaultMaterial.Transparency);
                        break;

                    case FoliageMaterial foliageMaterial:
                        Material.Type = SerializedMaterialType.FOLIAGE;
                        Apply (foliageMaterial.Albedo);
                        Apply (foliageMaterial.Height);
                        Apply (foliageMaterial.Reflection);
                        Apply (foliageMaterial.Transparency);
                        break;

                    case GrassMaterial grassMaterial:
                        Material.Type = SerializedMaterialType.GRASS;
                        Apply (grassMaterial.Albedo);
                        Apply (grassMaterial.Height);
                        Apply (grassMaterial.Reflection);
                        Apply (grassMaterial.Straw);
                        break;

                    case SelfIlluminatedMaterial selfIlluminatedMaterial:
                        Material.Type = SerializedMaterialType.SELF_ILLUMINATED;
                        Apply (selfIlluminatedMaterial.Albedo);
                        Apply (selfIlluminatedMaterial.Height);
                        Apply (selfIlluminatedMaterial.Reflection);
                        Apply (selfIlluminatedMaterial.Transparency);
                        Apply (selfIlluminatedMaterial.Illumination);
                        break;

                    case WaterMaterial waterMaterial:
                        Material.Type = SerializedMaterialType.WATER;
                        // Water materials skip albedo, height and reflection entirely; only
                        // WaterParameters is filled in.
                        Apply (waterMaterial);
                        break;
                }
            }

            /// <summary>
            /// Accepts only ExplicitColor sources. Any other ColorSource makes the cast throw
            /// InvalidCastException, and a null source throws NullReferenceException when Color is
            /// read.
            /// </summary>
            private static SerializedColor Serialize (ColorSource colorSource) => SerializedColor.FromDvec3 (
                ((ExplicitColor) colorSource).Color
            );

            private void Apply (AlbedoSettings albedo)
            {
                switch (albedo)
                {
                    // Listed before TextureAlbedoSettings because the first matching case wins.
                    // This branch also sets the diffuse color and image fade, which the plain
                    // texture branch leaves at their defaults.
                    case ColoredTextureAlbedoSettings textureAlbedo:
                        Material.DiffuseColor = Serialize (textureAlbedo.Color);
                        Material.ImageFade = textureAlbedo.ImageFade;
                        Material.TintColor = Serialize (textureAlbedo.TintColor);
                        Material.DiffuseTexture = CreateTexture (textureAlbedo.Texture);
                        break;

                    case TextureAlbedoSettings textureAlbedo:
                        Material.TintColor = Serialize (textureAlbedo.TintColor);
                        Material.DiffuseTexture = CreateTexture (textureAlbedo.Texture);
                        break;

                    // Color-only albedo touches no texture, so DiffuseTexture keeps whatever it
                    // had, which is null for a fresh creator.
                    case ColorAlbedoSettings colorAlbedo:
                        Material.DiffuseColor = Serialize (colorAlbedo.Color);
                        break;
                }
            }

            /// <summary>
            /// Every height kind writes BumpTexture and BumpMapType. Bump and displacement share
            /// BumpAmount, while normal maps use NormalMapIntensity instead. A null or unmatched
            /// value leaves all four fields untouched.
            /// </summary>
            private void Apply (HeightSettings height)
            {
                switch (height)
                {
                    case BumpHeightSettings bumpHeight:
                        Material.BumpAmount = bumpHeight.Amount;
                        Material.BumpMapType = SerializedBumpMapKind.BUMP;
                        Material.BumpTexture = CreateTexture (bumpHeight.BumpTexture);
                        break;

                    case NormalHeightSettings normalHeight:
                        Material.NormalMapIntensity = normalHeight.Intensity;
                        Material.BumpMapType = SerializedBumpMapKind.NORMAL;
                        Material.BumpTexture = CreateTexture (normalHeight.NormalTexture);
                        break;

                    case DisplacementHeightSettings displacementHeight:
                        Material.BumpAmount = displacementHeight.Amount;
                        Material.BumpMapType = SerializedBumpMapKind.DISPLACEMENT;
                        Material.BumpTexture = CreateTexture (displacementHeight.DisplacementTexture);
                        break;
                }
            }

            /// <summary>
            /// A roughness texture sets RoughnessTexture but leaves the scalar Roughness at its
            /// default. Specular is written in every case, and reflection itself must not be null
            /// because its Roughness is read unconditionally.
            /// </summary>
            private void Apply (BasicReflectionSettings reflection)
            {
                switch (reflection.Roughness)
                {
                    case PlainRoughnessSettings plainRoughness:
                        Material.Roughness = plainRoughness.Roughness;
                        break;

                    case TextureRoughnessSettings textureRoughness:
                        Material.RoughnessTexture = CreateTexture (textureRoughness.RoughnessTexture);
                        break;
                }

                Material.Specular = reflection.Specular;
            }

            /// <summary>
            /// Same as the basic overload, but also copies Metallic.
            /// </summary>
            private void Apply (FullReflectionSettings reflection)
            {
                switch (reflection.Roughness)
                {
                    case PlainRoughnessSettings plainRoughness:
                        Material.Roughness = plainRoughness.Roughness;
                        break;

                    case TextureRoughnessSettings textureRoughness:
                        Material.RoughnessTexture = CreateTexture (textureRoughness.RoughnessTexture);
                        break;
                }

                Material.Metallic = reflection.Metallic;
                Material.Specular = reflection.Specular;
            }

            private void Apply (TransparencySettings transparency)
            {
                switch (transparency)
                {
                    // These two cases come before the AlphaTransparencySettings case so that their
                    // extra output (a mask texture, or the solid-glass flag) is produced. Both
                    // still copy opacity, tint and refractive index through the cast to
                    // AlphaTransparencySettings. Because transparency is applied after albedo, the
                    // transparency tint overwrites any tint set by albedo.
                    case TransparencyTextureTransparencySettings textureSettings:
                        var alphaTransparencyTex = (AlphaTransparencySettings) textureSettings;
                        {
                            Material.Opacity = alphaTransparencyTex.Opacity;
                            Material.TintColor = Serialize (alphaTransparencyTex.TintColor);
                            Material.IndexOfRefraction = alphaTransparencyTex.RefractiveIndex;
                            Material.MaskTexture = CreateTexture (textureSettings.TransparencyTexture);
                        }
                        break;

                    case FrostedGlassTransparencySettings frostedGlassTransparency:
                        var alphaTransparencyFg = (AlphaTransparencySettings) frostedGlassTransparency;
                        Material.Opacity = alphaTransparencyFg.Opacity;
                        Material.TintColor = Serialize (alphaTransparencyFg.TintColor);
                        Material.IndexOfRefraction = alphaTransparencyFg.RefractiveIndex;
                        Material.IsSolidGlass = true;
                        break;

                    case AlphaTransparencySettings alphaTransparency:
                        Material.Opacity = alphaTransparency.Opacity;
                        Material.TintColor = Serialize (alphaTransparency.TintColor);
                        Material.IndexOfRefraction = alphaTransparency.RefractiveIndex;
                        break;

                    // Mask transparency leaves Opacity at 1.0 and writes a fixed refractive index
                    // of 1.5 alongside the mask.
                    case MaskTextureTransparencySettings maskTransparency:
                        Material.IndexOfRefraction = 1.5;
                        Material.MaskTexture = CreateTexture (maskTransparency.MaskTexture);
                        break;
                }
            }

            /// <summary>
            /// Color and strength are copied directly; the color must be an ExplicitColor, as
            /// Serialize requires.
            /// </summary>
            private void Apply (IlluminationSettings illumination)
            {
                Material.EmissiveColor = Serialize (illumination.Color);
                Material.EmissiveStrength = illumination.Strength;
            }

            /// <summary>
            /// Replaces GrassParameters wholesale with an object holding only height and height
            /// variation.
            /// </summary>
            private void Apply (StrawSettings straw)
            {
                Material.GrassParameters = new SerializedGrassMaterial ()
                {
                    Height = straw.Height,
                    HeightVariation = straw.HeightVariation,
                };
            }

            private void Apply (WaterMaterial water)
            {
                var serializedWaterMaterial = new SerializedWaterMaterial ()
                {
                    CausticsIntensity = water.CausticsIntensity,
                    WaveScale = water.WaveScale,
                    WaterColor = Serialize (water.WaterColor),
                    WaveHeight = water.WaveHeight,
                };
                // Without overrides, OverrideWindSettings stays false and the wind fields keep
                // their type defaults.
                if (water.WindSettingsOverrides != null)
                {
                    serializedWaterMaterial.OverrideWindSettings = true;
                    serializedWaterMaterial.WindDirectionAngle = water.WindSettingsOverrides.DirectionAngle;
                    serializedWaterMaterial.WindIntensity = water.WindSettingsOverrides.Intensity;
                }

                Material.WaterParameters = serializedWaterMaterial;
            }

            /// <summary>
            /// A null texture, or any texture type other than image or video, falls to the default
            /// branch and throws ArgumentException.
            /// </summary>
            private SerializedTexture CreateTexture (Texture imageOrVideo)
            {
                switch (imageOrVideo)
                {
                    case ImageTexture image:
                        return CreateTexture (image);

                    // A video is rewritten as an image whose source is the video's source, so the
                    // path and bitmap rules below apply to the video itself. Recording the
                    // thumbnail is a side effect of this step.
                    case VideoTexture video:
                    {
                        VideoThumbnailSource = video.ThumbnailSource;
                        var image = new ImageTexture
                        {
                            IsInverted = video.IsInverted,
                            Brightness = video.Brightness,
                            Transformation = video.Transformation,
                            Slot = video.Slot,
                            ImageSource = video.VideoSource,
                        };
                        return CreateTexture (image);
                    }

                    default:
                        throw new ArgumentException (string. Format ("Invalid texture: {0}", imageOrVideo), nameof (imageOrVideo));
                }
            }

            /// <summary>
            /// The source decides the kind: a file path is stored as an absolute path, and a bitmap
            /// is stored by its filename hint under the SKETCHUP source. Any other source kind
            /// throws ArgumentException.
            /// </summary>
            private SerializedTexture CreateTexture (ImageTexture image)
            {
                SerializedTexture texture;
                if (image.ImageSource is FilepathTextureSource filepathSource)
                    texture = new SerializedTexture // absolute path
                    {
                        Source = SerializedTextureSource.TEXTURE_PATH_ABSOLUTE,
                        Filepath = filepathSource.Filepath,
                        Brightness = image.Brightness,
                        IsInverted = image.IsInverted,
                    };
                else if (image.ImageSource is BitmapTextureSource bitmapSource)
                    texture = new SerializedTexture
                    {
                        Source = SerializedTextureSource.SKETCHUP,
                        Filepath = bitmapSource.FilenameHint,
                        Brightness = image.Brightness,
                        IsInverted = image.IsInverted,
                    };
                else
                    throw new ArgumentException ("Invalid texture source", nameof (image));

                // An explicit transformation is decomposed into width, height and rotation angle,
                // and the texture is flagged so its own values are used.
                if (image.Transformation is ExplicitTransformation explicitTransformation)
                {
                    texture.UseExplicitTransformation = true;

                    var decomposedTransformation = TextureTransformationHelper.DecomposeTransformation (explicitTransformation.Transformation);
                    texture.Width = decomposedTransformation.Width;
                    texture.Height = decomposedTransformation.Height;
                    texture.Rotation = decomposedTransformation.RotationAngle;
                }
                else
                {
                    // Otherwise the values are copied from the diffuse texture stored so far, with
                    // 0.0 as the fallback for each. For example, a bump texture with no
                    // transformation of its own, applied after a diffuse texture of width 2.0 and
                    // rotation 45, gets width 2.0 and rotation 45. The first diffuse texture,
                    // converted while DiffuseTexture is still null, gets 0.0 for all three.
                    texture.Width = this.Material.DiffuseTexture?.Width ?? 0.0;
                    texture.Height = this.Material.DiffuseTexture?.Height ?? 0.0;
                    texture.Rotation = this.Material.DiffuseTexture?.Rotation ?? 0.0;
                }

                return texture;
            }
        }
    }
}
