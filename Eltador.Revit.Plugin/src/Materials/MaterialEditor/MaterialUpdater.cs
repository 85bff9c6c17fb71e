/*
 * Writes CAD material settings into a Revit material's appearance asset and its shaded graphics
 * color. Update opens an appearance edit scope and dispatches on the concrete material type in
 * UpdateAppearance. From there it calls separate writers for albedo, height, roughness or
 * reflection, transparency, self-illumination and water. Each writer ends in typed Assign*Property
 * helpers that look properties up by name and wrap Revit argument errors in
 * NonWritableMaterialException. Texture slots go through AssignImageProperty, which connects a
 * unified bitmap asset and turns the texture transformation into real-world scale and rotation.
 * The albedo texture's explicit transformation is computed once per update and handed to the other
 * maps, so implicitly placed maps follow it.
 */
using System;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Visual;
using Eltador.Cad.Materials;
using Eltador.Materials;
using Eltador.Materials.Textures;
using Eltador.Threading;
using Eltador.UnitConversion;
using GlmSharp;
using Color = Autodesk.Revit.DB.Color;
using Material = Autodesk.Revit.DB.Material;

namespace Eltador.Revit.Plugin.Materials.MaterialEditor
{
    /// <summary>
    /// Stateless: the class has no fields, and every helper is static and works only on the
    /// arguments it is given.
    /// </summary>
    public class MaterialUpdater : IMaterialUpdater
    {
        /// <summary>
        /// Returns false without writing anything when the appearance asset cannot be opened for
        /// editing; otherwise it writes newMaterial into the asset and commits. previousMaterial is
        /// read only for water, to decide whether the asset's diffuse color may be overwritten. An
        /// exception thrown by a writer skips the Commit call before the scope is disposed.
        /// </summary>
        public bool Update(Material revitMaterial, Cad.Materials.Material newMaterial,
            Cad.Materials.Material previousMaterial)
        {
            using (var appearanceAssetEditScope = new AppearanceAssetEditScope(revitMaterial.Document))
            {
                var asset = appearanceAssetEditScope.Start(revitMaterial.AppearanceAssetId);
                // A null asset leaves nothing to write, so the scope is cancelled rather than
                // committed and the caller gets false.
                if (asset == null)
                {
                    appearanceAssetEditScope.Cancel();
                    return false;
                }

                UpdateAppearance(asset, newMaterial, previousMaterial);

                appearanceAssetEditScope.Commit(true);
            }

            return true;
        }

        /// <summary>
        /// Changes only the shaded-view color, inside its own transaction, and leaves the
        /// appearance asset untouched.
        /// </summary>
        public void UpdateGraphics(Material revitMaterial, Cad.Materials.Material newMaterial)
        {
            using (var safeTransaction = new SafeTransaction(revitMaterial.Document, "Update Graphics Color"))
            {
                UpdateGraphicsColor(revitMaterial, newMaterial);
                safeTransaction.Commit();
            }
        }

        /// <summary>
        /// Resets the material to a neutral state: shaded color 80,80,80 and, in the asset, the
        /// same gray as diffuse, no bump map, glossiness 0.5, no transparency and zero
        /// self-illumination luminance. The shaded color is set before the edit scope opens, so it
        /// stays changed even when the asset cannot be edited.
        /// </summary>
        public void SetDefaultValues(Material revitMaterial)
        {
            var color = new Color(80, 80, 80);
            revitMaterial.Color = color;
            using (var appearanceAssetEditScope = new AppearanceAssetEditScope(revitMaterial.Document))
            {
                var asset = appearanceAssetEditScope.Start(revitMaterial.AppearanceAssetId);
                if (asset == null)
                {
                    appearanceAssetEditScope.Cancel();
                    return;
                }

                // Each 0–255 channel goes through RgbSingleToLinearSingle, because albedo colors
                // are later written through ConvertColor, which applies LinearDoubleToRgbByte.
                var colorValue =
                    new dvec3(((float) color.Red).RgbSingleToLinearSingle(), ((float) color.Green).RgbSingleToLinearSingle(),
                        ((float) color.Blue).RgbSingleToLinearSingle());
                UpdateAlbedo(asset, new ColorAlbedoSettings
                {
                    Color = colorValue
                });
                // The default transformation is never read in this method: a null height, a plain
                // roughness and a null transparency all take branches that do not use it.
                UpdateHeight(asset, null, default);
                UpdateRoughness(asset, new PlainRoughnessSettings
                {
                    Roughness = 0.5
                }, default);
                UpdateTransparency(asset, null, default);
                ClearSelfIllumination(asset);

                appearanceAssetEditScope.Commit(true);
            }
        }

        /// <summary>
        /// When GetAlbedoColor yields anything other than an ExplicitColor, the shaded color is
        /// left as it was.
        /// </summary>
        private static void UpdateGraphicsColor(Material revitMaterial, Cad.Materials.Material newMaterial)
        {
            if (newMaterial.GetAlbedoColor() is ExplicitColor albedo)
            {
                revitMaterial.Color = ConvertColor(albedo);
            }
        }

        /// <summary>
        /// Cases are tested in order and the first matching type wins. An unlisted material type
        /// throws at the default case before any property has been written.
        /// </summary>
        private static void UpdateAppearance(Asset asset, Cad.Materials.Material newMaterial,
            Cad.Materials.Material previousMaterial)
        {
            // Computed before any writer runs, so that bump, roughness, transparency and
            // self-illumination maps with an implicit transformation take the albedo's placement.
            // For example, a texture albedo with an ExplicitTransformation passes its matrix on,
            // while a color albedo gives identity.
            var albedoTransformation = ExtractAlbedoTransformation(newMaterial);
            switch (newMaterial)
            {
                case CarpetMaterial carpet:
                    UpdateAlbedo(asset, carpet.Albedo);
                    UpdateHeight(asset, carpet.Height, albedoTransformation);
                    // The UpdateReflection overload is picked at compile time by the declared type
                    // of Reflection. Only the FullReflectionSettings overload writes the metal
                    // flag.
                    UpdateReflection(asset, carpet.Reflection, albedoTransformation);
                    break;
                case ClearcoatMaterial clearcoat:
                    UpdateAlbedo(asset, clearcoat.Albedo);
                    UpdateHeight(asset, clearcoat.Height, albedoTransformation);
                    UpdateReflection(asset, clearcoat.Reflection, albedoTransformation);
                    break;
                case DefaultMaterial defaultMaterial:
                    UpdateAlbedo(asset, defaultMaterial.Albedo);
                    UpdateHeight(asset, defaultMaterial.Height, albedoTransformation);
                    UpdateReflection(asset, defaultMaterial.Reflection, albedoTransformation);
                    // For alpha transparency, the tint toggle and tint color written here replace
                    // the ones UpdateAlbedo has just set.
                    UpdateTransparency(asset, defaultMaterial.Transparency, albedoTransformation);
                    // Self-illumination is zeroed only for default and glass materials. Carpet,
                    // clearcoat, foliage and grass leave the luminance at whatever value it had.
                    ClearSelfIllumination(asset);
                    break;
                case FoliageMaterial foliage:
                    UpdateAlbedo(asset, foliage.Albedo);
                    UpdateHeight(asset, foliage.Height, albedoTransformation);
                    UpdateReflection(asset, foliage.Reflection, albedoTransformation);
                    break;
                case GrassMaterial grass:
                    UpdateAlbedo(asset, grass.Albedo);
                    UpdateHeight(asset, grass.Height, albedoTransformation);
                    UpdateReflection(asset, grass.Reflection, albedoTransformation);
                    break;
                case SelfIlluminatedMaterial selfIlluminatedMaterial:
                    UpdateSelfIllumination(asset, selfIlluminatedMaterial, albedoTransformation);
                    UpdateAlbedo(asset, selfIlluminatedMaterial.Albedo);
                    UpdateHeight(asset, selfIlluminatedMaterial.Height, albedoTransformation);
                    // Only the roughness is taken from Reflection here, so the metal flag keeps
                    // its previous value.
                    UpdateRoughness(asset, selfIlluminatedMaterial.Reflection.Roughness, albedoTransformation);
                    UpdateTransparency(asset, selfIlluminatedMaterial.Transparency, albedoTransformation);
                    break;
                case WaterMaterial waterMaterial:
                    // For water, no albedo, height or roughness writer runs, and UpdateWater may
                    // leave the asset completely unchanged.
                    UpdateWater(asset, waterMaterial, previousMaterial);
                    break;
                case GlassMaterial glassMaterial:
                    // The plain color or the colored-texture base color is forced to white before
                    // writing. The glass material's own albedo object is not modified.
                    UpdateAlbedo(asset, MakeAlbedoWhite(glassMaterial.Albedo));
                    UpdateHeight(asset, glassMaterial.Height, albedoTransformation);
                    UpdateReflection(asset, glassMaterial.Reflection, albedoTransformation);
                    UpdateTransparency(asset, glassMaterial.Transparency, albedoTransformation);
                    ClearSelfIllumination(asset);
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(newMaterial));
            }
        }

        /// <summary>
        /// Returns a new settings object instead of changing the argument. A plain color becomes
        /// (1,1,1). A colored texture keeps its texture, tint and fade but gets (1,1,1) as its
        /// color. Any other albedo type, such as a plain texture albedo, is returned as is.
        /// </summary>
        private static AlbedoSettings MakeAlbedoWhite(AlbedoSettings albedo)
        {
            switch (albedo)
            {
                case ColorAlbedoSettings _:
                    return new ColorAlbedoSettings
                    {
                        Color = dvec3.Ones
                    };
                case ColoredTextureAlbedoSettings colorTextureAlbedo:
                    return new ColoredTextureAlbedoSettings
                    {
                        Texture = colorTextureAlbedo.Texture,
                        TintColor = colorTextureAlbedo.TintColor,
                        ImageFade = colorTextureAlbedo.ImageFade,
                        Color = dvec3.Ones
                    };
                default:
                    return albedo;
            }
        }

        /// <summary>
        /// Water and any unlisted material type yield identity, so their maps receive no extra
        /// placement.
        /// </summary>
        private static dmat3 ExtractAlbedoTransformation(Cad.Materials.Material material)
        {
            switch (material)
            {
                case CarpetMaterial carpet:
                    return ExtractAlbedoTransformation(carpet.Albedo);
                case ClearcoatMaterial clearcoat:
                    return ExtractAlbedoTransformation(clearcoat.Albedo);
                case DefaultMaterial defaultMaterial:
                    return ExtractAlbedoTransformation(defaultMaterial.Albedo);
                case FoliageMaterial foliage:
                    return ExtractAlbedoTransformation(foliage.Albedo);
                case GrassMaterial grass:
                    return ExtractAlbedoTransformation(grass.Albedo);
                case SelfIlluminatedMaterial selfIlluminatedMaterial:
                    return ExtractAlbedoTransformation(selfIlluminatedMaterial.Albedo);
                case GlassMaterial glassMaterial:
                    return ExtractAlbedoTransformation(glassMaterial.Albedo);
                default:
                    return dmat3.Identity;
            }
        }

        /// <summary>
        /// Only a texture albedo whose texture carries an ExplicitTransformation contributes a
        /// matrix. A color albedo or an implicitly placed texture yields identity.
        /// </summary>
        private static dmat3 ExtractAlbedoTransformation(AlbedoSettings albedo)
        {
            if (albedo is TextureAlbedoSettings textureAlbedo &&
                textureAlbedo.Texture.Transformation is ExplicitTransformation transformation)
            {
                return transformation.Transformation;
            }

            return dmat3.Identity;
        }

        /// <summary>
        /// A null albedo leaves every diffuse and tint property untouched. Colors are cast to
        /// ExplicitColor, so any other color kind throws InvalidCastException. An albedo that is
        /// neither ColorAlbedoSettings nor TextureAlbedoSettings also fails, at the cast in the
        /// default branch.
        /// </summary>
        private static void UpdateAlbedo(Asset asset, AlbedoSettings albedo)
        {
            if (albedo == null)
            {
                return;
            }

            switch (albedo)
            {
                case ColorAlbedoSettings colorAlbedoSettings:
                {
                    // The bitmap link is removed before the color is written, so no texture from
                    // an earlier update stays connected to the diffuse slot.
                    RemoveConnectedProperty(asset, "generic_diffuse");
                    var color = ((ExplicitColor) colorAlbedoSettings.Color).Color;
                    AssignColorProperty(asset, "generic_diffuse", color);
                    AssignBooleanProperty(asset, "common_Tint_toggle", false);
                    break;
                }
                default:
                {
                    var textureAlbedoSettings = (TextureAlbedoSettings) albedo;
                    // Texture kinds other than image and video connect no bitmap, but they still
                    // receive the tint and fade settings below.
                    switch (textureAlbedoSettings.Texture)
                    {
                        case ImageTexture imageTexture:
                            // The albedo image gets identity as its fallback, so an implicit
                            // transformation on the albedo itself adds no scaling or rotation.
                            AssignImageProperty(asset, "generic_diffuse", imageTexture, dmat3.Identity);
                            break;
                        case VideoTexture videoTexture:
                        {
                            // No video textures in Revit.
                            var thumbnail = GetThumbnail(videoTexture);
                            AssignImageProperty(asset, "generic_diffuse", thumbnail, dmat3.Identity);
                            break;
                        }
                    }

                    // Texture albedos always switch the tint on, whereas the plain color branch
                    // switches it off.
                    AssignBooleanProperty(asset, "common_Tint_toggle", true);
                    var tintColor = ((ExplicitColor) textureAlbedoSettings.TintColor).Color;
                    AssignColorProperty(asset, "common_Tint_color", tintColor);

                    // A colored texture writes its own fade value and base color into
                    // generic_diffuse. A plain texture albedo always gets fade 1.
                    if (albedo is ColoredTextureAlbedoSettings colorTextureAlbedo)
                    {
                        AssignDoubleProperty(asset, "generic_diffuse_image_fade", colorTextureAlbedo.ImageFade);
                        var color = ((ExplicitColor) colorTextureAlbedo.Color).Color;
                        AssignColorProperty(asset, "generic_diffuse", color);
                    }
                    else
                    {
                        AssignDoubleProperty(asset, "generic_diffuse_image_fade", 1);
                    }

                    break;
                }
            }
        }

        /// <summary>
        /// Builds an image texture from the video's thumbnail and keeps the video's brightness,
        /// slot, transformation and inversion. A file-content source contributes its FilenameHint
        /// as the path. Bitmap and any other sources throw ArgumentOutOfRangeException.
        /// </summary>
        private static ImageTexture GetThumbnail(VideoTexture videoTexture)
        {
            string filepath;
            switch (videoTexture.ThumbnailSource)
            {
                case FileContentTextureSource fileContent:
                    filepath = fileContent.FilenameHint;
                    break;
                case FilepathTextureSource filepathSource:
                    filepath = filepathSource.Filepath;
                    break;
                case BitmapTextureSource _:
                    throw new ArgumentOutOfRangeException();
                default:
                    throw new ArgumentOutOfRangeException();
            }

            return new ImageTexture
            {
                Brightness = videoTexture.Brightness,
                Slot = videoTexture.Slot,
                Transformation = videoTexture.Transformation,
                IsInverted = videoTexture.IsInverted,
                ImageSource = new FilepathTextureSource
                {
                    Filepath = filepath
                }
            };
        }

        /// <summary>
        /// Bump and displacement both feed the single generic_bump_map slot, along with their
        /// amount. Null removes the bitmap link but leaves generic_bump_amount unchanged. An
        /// unknown subtype throws.
        /// </summary>
        private static void UpdateHeight(Asset asset, HeightSettings height, dmat3 albedoTransformation)
        {
            switch (height)
            {
                case BumpHeightSettings bumpHeightSettings:
                    AssignImageProperty(asset, "generic_bump_map", bumpHeightSettings.BumpTexture, albedoTransformation);
                    AssignDoubleProperty(asset, "generic_bump_amount", bumpHeightSettings.Amount);
                    break;
                case NormalHeightSettings _:
                    // No normal map in Revit
                    break;
                case DisplacementHeightSettings displacementHeightSettings:
                    AssignImageProperty(asset, "generic_bump_map", displacementHeightSettings.DisplacementTexture,
                        albedoTransformation);
                    AssignDoubleProperty(asset, "generic_bump_amount", displacementHeightSettings.Amount);
                    break;
                case null:
                    RemoveConnectedProperty(asset, "generic_bump_map");
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(height));
            }
        }

        /// <summary>
        /// Basic reflection carries only roughness, so the metal flag is left as it was.
        /// </summary>
        private static void UpdateReflection(Asset asset, BasicReflectionSettings reflection, dmat3 albedoTransformation)
        {
            UpdateRoughness(asset, reflection.Roughness, albedoTransformation);
        }

        private static void UpdateReflection(Asset asset, FullReflectionSettings reflection, dmat3 albedoTransformation)
        {
            void UpdateMetallic(double metallic)
            {
                // Any metallic value above zero, for example 0.01, sets the material to metal. A
                // value of 0 or below clears the flag.
                AssignBooleanProperty(asset, "generic_is_metal", metallic > 0);
            }

            UpdateMetallic(reflection.Metallic);
            UpdateRoughness(asset, reflection.Roughness, albedoTransformation);
        }

        /// <summary>
        /// The asset holds glossiness, so both branches invert the roughness. A plain roughness of
        /// 0.3 becomes glossiness 0.7, and a roughness texture is connected with its IsInverted
        /// flag flipped. A null or unknown roughness reaches the default case and throws.
        /// </summary>
        private static void UpdateRoughness(Asset asset, RoughnessSettings roughness, dmat3 albedoTransformation)
        {
            switch (roughness)
            {
                case PlainRoughnessSettings plainRoughnessSettings:
                {
                    var glossines = 1.0 - plainRoughnessSettings.Roughness;
                    AssignDoubleProperty(asset, "generic_glossiness", glossines);
                    // The value is written first and the texture link removed afterwards, so no
                    // bitmap from an earlier texture roughness stays connected to the slot.
                    RemoveConnectedProperty(asset, "generic_glossiness");
                    break;
                }
                case TextureRoughnessSettings textureRoughnessSettings:
                {
                    var texture = GetInverted(textureRoughnessSettings.RoughnessTexture);
                    AssignImageProperty(asset, "generic_glossiness", texture, albedoTransformation);
                    break;
                }
                default:
                    throw new ArgumentOutOfRangeException(nameof(roughness));
            }
        }

        /// <summary>
        /// Handles three shapes: alpha (optionally with a transparency texture), a mask through the
        /// cutout slot, and none. Each branch clears the slot the others would use, so switching
        /// from one kind to another leaves no stale bitmap. Any other subtype matches no case and
        /// changes nothing.
        /// </summary>
        private static void UpdateTransparency(Asset asset, TransparencySettings transparencySettings,
            dmat3 albedoTransformation)
        {
            switch (transparencySettings)
            {
                case AlphaTransparencySettings alphaTransparencySettings:
                {
                    // An opacity of 0.25 becomes transparency 0.75.
                    AssignDoubleProperty(asset, "generic_transparency", 1 - alphaTransparencySettings.Opacity);
                    AssignDoubleProperty(asset, "generic_refraction_index",
                        alphaTransparencySettings.RefractiveIndex);
                    AssignBooleanProperty(asset, "common_Tint_toggle", true);
                    AssignColorProperty(asset, "common_Tint_color",
                        (ExplicitColor) alphaTransparencySettings.TintColor);

                    RemoveConnectedProperty(asset, "generic_cutout_opacity");
                    // A transparency texture is connected with its IsInverted flag flipped through
                    // GetInverted. The plain alpha case removes any previous texture link instead.
                    if (transparencySettings is TransparencyTextureTransparencySettings
                        textureTransparencySettings)
                    {
                        var transparencyTexture =
                            GetInverted(textureTransparencySettings.TransparencyTexture);
                        AssignImageProperty(asset, "generic_transparency", transparencyTexture,
                            albedoTransformation);
                    }
                    else
                    {
                        RemoveConnectedProperty(asset, "generic_transparency");
                    }

                    break;
                }
                case MaskTextureTransparencySettings maskTransparencySettings:
                    // Transparency is zeroed and its texture link removed, so only the cutout map
                    // carries the mask.
                    AssignDoubleProperty(asset, "generic_transparency", 0);
                    RemoveConnectedProperty(asset, "generic_transparency");
                    AssignImageProperty(asset, "generic_cutout_opacity", maskTransparencySettings.MaskTexture,
                        albedoTransformation);
                    break;
                case null:
                    AssignDoubleProperty(asset, "generic_transparency", 0);
                    RemoveConnectedProperty(asset, "generic_transparency");
                    RemoveConnectedProperty(asset, "generic_cutout_opacity");
                    break;
            }
        }

        /// <summary>
        /// The filter map takes the albedo bitmap only when the albedo is an image texture;
        /// otherwise its link is removed. The same property then gets the illumination color,
        /// luminance comes from Strength, and the color temperature is always set to 6600 whatever
        /// the material holds.
        /// </summary>
        private static void UpdateSelfIllumination(Asset asset, SelfIlluminatedMaterial selfIlluminatedMaterial,
            dmat3 albedoTransformation)
        {
            if (!(selfIlluminatedMaterial.Albedo is TextureAlbedoSettings {Texture: ImageTexture textureAlbedo}))
            {
                RemoveConnectedProperty(asset, "generic_self_illum_filter_map");
            }
            else
            {
                AssignImageProperty(asset, "generic_self_illum_filter_map", textureAlbedo, albedoTransformation);
            }

            AssignColorProperty(asset, "generic_self_illum_filter_map", selfIlluminatedMaterial.Illumination.Color);
            AssignDoubleProperty(asset, "generic_self_illum_luminance", selfIlluminatedMaterial.Illumination.Strength);
            AssignDoubleProperty(asset, "generic_self_illum_color_temperature", 6600);
        }

        /// <summary>
        /// Only the luminance is reset. The filter map, its color and the color temperature keep
        /// their previous values.
        /// </summary>
        private static void ClearSelfIllumination(Asset asset)
        {
            AssignDoubleProperty(asset, "generic_self_illum_luminance", 0);
        }

        /// <summary>
        /// Writes transparency 0.8, refraction index 1.33 and the water color as diffuse only when
        /// there is no previous water material, or when the asset's current diffuse still equals
        /// the previous water color. For example, if the previous color is c and the asset holds c,
        /// all three values are rewritten. If the asset holds d, which differs from c, nothing is
        /// written.
        /// </summary>
        private static void UpdateWater(Asset asset, WaterMaterial waterMaterial, Cad.Materials.Material previousMaterial)
        {
            var previousWaterMaterial = previousMaterial as WaterMaterial;
            // previousColor is null when the previous material is not water or when its water
            // color is not explicit.
            var previousColor = (previousWaterMaterial?.WaterColor as ExplicitColor)?.Color;
            // The stored diffuse is read back from the asset so it can be compared with the
            // previous water color.
            var currentColor = asset.FindByName("generic_diffuse").ParseColor();
            var unchanged = previousColor == currentColor;
            if (previousWaterMaterial == null || unchanged)
            {
                AssignDoubleProperty(asset, "generic_transparency", 0.8);
                AssignDoubleProperty(asset, "generic_refraction_index", 1.33);
                AssignColorProperty(asset, "generic_diffuse",
                    ((ExplicitColor) waterMaterial.WaterColor).Color);
            }
        }

        /// <summary>
        /// Returns a copy with IsInverted negated and brightness, slot, transformation and source
        /// carried over, so the caller's texture is left unchanged. A null texture passes through
        /// as null.
        /// </summary>
        private static ImageTexture GetInverted(ImageTexture texture)
        {
            if (texture == null)
            {
                return null;
            }

            var invertedTexture = new ImageTexture
            {
                Brightness = texture.Brightness,
                Slot = texture.Slot,
                Transformation = texture.Transformation,
                ImageSource = texture.ImageSource,
                IsInverted = !texture.IsInverted
            };

            return invertedTexture;
        }

        /// <summary>
        /// Callers pass feet, and the value is converted into whatever unit the property itself
        /// uses. Only Revit's ArgumentException is wrapped in NonWritableMaterialException. A
        /// property of another type fails the cast with an InvalidCastException, which is not
        /// caught.
        /// </summary>
        private static void AssignDistanceProperty(Asset asset, string propertyName, double value)
        {
            try
            {
                var distanceProperty = (AssetPropertyDistance) asset.FindByName(propertyName);
                distanceProperty.Value = UnitUtils.Convert(value, UnitSpecification.Feet,
                    distanceProperty.GetUnitSpecification());
            }
            catch (Autodesk.Revit.Exceptions.ArgumentException e)
            {
                throw new NonWritableMaterialException($"Cannot assign value to distance property {propertyName}",
                    e);
            }
        }

        /// <summary>
        /// Accepts float or double properties. A float property receives the value narrowed to
        /// single precision; any other property goes through the double cast.
        /// </summary>
        private static void AssignDoubleProperty(Asset asset, string propertyName, double value)
        {
            try
            {
                var property = asset.FindByName(propertyName);
                if (property is AssetPropertyFloat floatProperty)
                {
                    floatProperty.Value = (float) value;
                }
                else
                {
                    ((AssetPropertyDouble) property).Value = value;
                }
            }
            catch (Autodesk.Revit.Exceptions.ArgumentException e)
            {
                throw new NonWritableMaterialException($"Cannot assign value to double property {propertyName}",
                    e);
            }
        }

        private static void AssignBooleanProperty(Asset asset, string propertyName, bool value)
        {
            try
            {
                ((AssetPropertyBoolean) asset.FindByName(propertyName)).Value = value;
            }
            catch (Autodesk.Revit.Exceptions.ArgumentException e)
            {
                throw new NonWritableMaterialException($"Cannot assign value to boolean property {propertyName}",
                    e);
            }
        }

        private static void AssignStringProperty(Asset asset, string propertyName, string value)
        {
            try
            {
                ((AssetPropertyString) asset.FindByName(propertyName)).Value = value;
            }
            catch (Autodesk.Revit.Exceptions.ArgumentException e)
            {
                throw new NonWritableMaterialException($"Cannot assign value to string property {propertyName}",
                    e);
            }
        }

        /// <summary>
        /// eltadorColor is passed through ConvertColor, which converts each channel with
        /// LinearDoubleToRgbByte, before it is stored with SetValueAsColor.
        /// </summary>
        private static void AssignColorProperty(Asset asset, string propertyName, dvec3 eltadorColor)
        {
            try
            {
                var property = (AssetPropertyDoubleArray4d) asset.FindByName(propertyName);
                var colorValue = ConvertColor(eltadorColor);
                property.SetValueAsColor(colorValue);
            }
            catch (Autodesk.Revit.Exceptions.ArgumentException e)
            {
                throw new NonWritableMaterialException($"Cannot assign value to color property {propertyName}",
                    e);
            }
        }

        /// <summary>
        /// Shared entry point for every texture slot. It first makes sure a unified bitmap asset is
        /// connected to the named property, then writes path, inversion, brightness and placement
        /// into that bitmap. Only file-path sources are accepted; any other source throws after the
        /// bitmap has already been connected. albedoTransformation is used only for an implicit
        /// transformation: an explicit one uses its own matrix, and anything else, including null,
        /// gets identity.
        /// </summary>
        internal static void AssignImageProperty(Asset asset, string propertyName, ImageTexture imageTexture,
            dmat3 albedoTransformation)
        {
            var connectedAsset = GetOrCreateBitmapProperty(asset.FindByName(propertyName));

            if (imageTexture.ImageSource is FilepathTextureSource filepathTextureSource)
            {
                AssignStringProperty(connectedAsset, UnifiedBitmap.UnifiedbitmapBitmap,
                    filepathTextureSource.Filepath);
            }
            else
            {
                throw new ArgumentOutOfRangeException(nameof(imageTexture));
            }

            AssignBooleanProperty(connectedAsset, UnifiedBitmap.UnifiedbitmapInvert, imageTexture.IsInverted);
            AssignDoubleProperty(connectedAsset, UnifiedBitmap.UnifiedbitmapRGBAmount, imageTexture.Brightness);

            switch (imageTexture.Transformation)
            {
                case ImplicitTransformation _:
                    UpdateTransformation(connectedAsset, albedoTransformation);
                    break;
                case ExplicitTransformation cameraTransformation:
                    UpdateTransformation(connectedAsset, cameraTransformation.Transformation);
                    break;
                default:
                    UpdateTransformation(connectedAsset, dmat3.Identity);
                    break;
            }
        }

        /// <summary>
        /// Reuses a connected asset only when its Name is UnifiedBitmapSchema. Any other connected
        /// asset is removed and replaced with a new bitmap asset, so callers either get a bitmap to
        /// write into or a NonWritableMaterialException.
        /// </summary>
        private static Asset GetOrCreateBitmapProperty(AssetProperty property)
        {
            var connectedAsset = property.GetSingleConnectedAsset();
            if (connectedAsset is not null)
            {
                if (connectedAsset.Name == "UnifiedBitmapSchema")
                {
                    // already a bitmap
                    return connectedAsset;
                }

                // Remove wrong connected asset
                property.RemoveConnectedAsset();
            }

            // Create bitmap asset if not existing
            property.AddConnectedAsset("UnifiedBitmapSchema");

            // The asset is read again after AddConnectedAsset; if it is still null,
            // NonWritableMaterialException is thrown.
            return property.GetSingleConnectedAsset()
                   ?? throw new NonWritableMaterialException("Could not create bitmap");
        }

        private static void RemoveConnectedProperty(Asset asset, string propertyName)
        {
            // A property that cannot be found is skipped silently because of the null-conditional
            // call.
            asset.FindByName(propertyName)?.RemoveConnectedAsset();
        }

        /// <summary>
        /// Only the first two columns are used; the third is replaced with (0,0,1), so a third
        /// column of (2,3,1), for example, does not reach the decomposition. Width and height are
        /// converted from meters to feet here, and AssignDistanceProperty then converts feet into
        /// the property's own unit. The rotation angle goes from radians to degrees, so π/2 becomes
        /// 90.
        /// </summary>
        internal static void UpdateTransformation(Asset connectedAsset, dmat3 transformation)
        {
            var xAxis = transformation.Column0;
            var yAxis = transformation.Column1;
            var constrainedTransformation = new dmat3(xAxis, yAxis, new dvec3(0, 0, 1));
            var decomposedTransformation =
                TextureTransformationHelper.DecomposeTransformation(constrainedTransformation);

            AssignDistanceProperty(connectedAsset, UnifiedBitmap.TextureRealWorldScaleX,
                LengthUnitConverter.MeterToFoot(decomposedTransformation.Width));
            AssignDistanceProperty(connectedAsset, UnifiedBitmap.TextureRealWorldScaleY,
                LengthUnitConverter.MeterToFoot(decomposedTransformation.Height));

            var revitRotation = Calculator.RadianToDegree(decomposedTransformation.RotationAngle);
            AssignDoubleProperty(connectedAsset, UnifiedBitmap.TextureWAngle, revitRotation);
        }

        /// <summary>
        /// Each linear channel goes through LinearDoubleToRgbByte to produce the byte components of
        /// Revit's Color.
        /// </summary>
        private static Color ConvertColor(dvec3 color)
        {
            return new Color(color.r.LinearDoubleToRgbByte(), color.g.LinearDoubleToRgbByte(),
                color.b.LinearDoubleToRgbByte());
        }
    }
}
