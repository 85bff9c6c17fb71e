/*
 * Turns an ExchangeableMaterial back into an ExportedMaterial. It fills a fresh MaterialParameter
 * and TextureParams field by field, then wraps them with the material's name. Input arrays must
 * have exactly the length the forward direction produces. A null or wrong-length array is skipped,
 * so those fields keep the defaults of the new MaterialParameter or of the INVALID grass and water
 * values. Texture slots go through a local mapper that starts from TextureSlotParams.Default.
 * ConvertToExportedMaterialWithCoercedTransformation runs this conversion and then replaces unset
 * texture transformations with concrete matrices.
 */
using Eltador.FileFormats.ExchangeableMaterials;
using Eltador.RendererApi;
using GlmSharp;
using Eltador.Materials.Textures;

namespace Eltador.Materials
{
    public static partial class ExchangeableMaterialConverter
    {
        /// <summary>
        /// Extension method; exchangeableMaterial itself is dereferenced directly, but its colour
        /// arrays, textures and grass and water blocks may each be null.
        /// </summary>
        public static ExportedMaterial ConvertToExportedMaterial(this ExchangeableMaterial exchangeableMaterial)
        {
            var exportedMaterialParameter = new MaterialParameter();
            var exportedMaterialTexture = new TextureParams();

            exportedMaterialParameter.materialType = MapExchangeableMaterialType(exchangeableMaterial.Type);
            exportedMaterialParameter.doubleSided = exchangeableMaterial.DoubleSided;
            // Example: DiffuseColor {0.8, 0.2, 0.1} fills R, G and B in that order; null or a
            // two-element array leaves all three at their MaterialParameter defaults rather than
            // filling some of them.
            if (exchangeableMaterial.DiffuseColor?.Length == 3)
            {
                exportedMaterialParameter.diffuseColorR = exchangeableMaterial.DiffuseColor[0];
                exportedMaterialParameter.diffuseColorG = exchangeableMaterial.DiffuseColor[1];
                exportedMaterialParameter.diffuseColorB = exchangeableMaterial.DiffuseColor[2];
            }
            exportedMaterialTexture.DiffuseTexture = MapImportedTextureToTextureSlot(exchangeableMaterial.DiffuseTexture);
            exportedMaterialParameter.imageFade = exchangeableMaterial.ImageFade;
            exportedMaterialParameter.opacity = exchangeableMaterial.Opacity;
            exportedMaterialTexture.MaskTexture = MapImportedTextureToTextureSlot(exchangeableMaterial.MaskTexture);
            if (exchangeableMaterial.TintColor?.Length == 3)
            {
                exportedMaterialParameter.tintColorR = exchangeableMaterial.TintColor[0];
                exportedMaterialParameter.tintColorG = exchangeableMaterial.TintColor[1];
                exportedMaterialParameter.tintColorB = exchangeableMaterial.TintColor[2];
            }
            exportedMaterialParameter.isSolidGlass = exchangeableMaterial.IsSolidGlass;
            if (exchangeableMaterial.EmissiveColor?.Length == 3)
            {
                exportedMaterialParameter.emissiveColorR = exchangeableMaterial.EmissiveColor[0];
                exportedMaterialParameter.emissiveColorG = exchangeableMaterial.EmissiveColor[1];
                exportedMaterialParameter.emissiveColorB = exchangeableMaterial.EmissiveColor[2];
            }
            exportedMaterialParameter.emissiveStrength = exchangeableMaterial.EmissiveStrength;
            exportedMaterialTexture.BumpTexture = MapImportedTextureToTextureSlot(exchangeableMaterial.BumpTexture);
            exportedMaterialParameter.bumpAmount = exchangeableMaterial.BumpAmount;
            // HEIGHT_MAP and any unrecognised kind both become BUMP, so a forward-then-back round
            // trip keeps NORMAL, BUMP and DISPLACEMENT unchanged.
            exportedMaterialParameter.bumpMapKind = MapExchangeableBumpMapKind(exchangeableMaterial.BumpMapType);
            exportedMaterialParameter.roughness = exchangeableMaterial.Roughness;
            exportedMaterialTexture.RoughnessTexture = MapImportedTextureToTextureSlot(exchangeableMaterial.RoughnessTexture);
            exportedMaterialParameter.metallic = exchangeableMaterial.Metallic;
            exportedMaterialParameter.specular = exchangeableMaterial.Specular;
            exportedMaterialParameter.refraction = exchangeableMaterial.Refraction;

            // Grass settings start from GrassParams.INVALID so that fields not carried by the
            // exchange format keep their defaults; a null block leaves grassParams as the
            // MaterialParameter default instead.
            if (exchangeableMaterial.GrassParameters != null)
            {
                exportedMaterialParameter.grassParams = GrassParams.INVALID;

                // The helper returns GrassTextureType, which is cast to the TEXTURE_TYPE field
                // type; the carpet check below uses the same cast so the comparison is made in
                // TEXTURE_TYPE terms.
                exportedMaterialParameter.grassParams.textureType = (TEXTURE_TYPE)MapExchangeableGrassTextureType(
                    exchangeableMaterial.GrassParameters.GrassTextureType);
                exportedMaterialParameter.grassParams.Height = exchangeableMaterial.GrassParameters.GrassHeight;
                exportedMaterialParameter.grassParams.HeightVariation =
                    exchangeableMaterial.GrassParameters.GrassHeightVariation;

                // ConvertToCarpetMaterial runs after Height and HeightVariation are set, so it
                // works on the imported values, and its return value replaces the whole
                // grassParams.
                if (exportedMaterialParameter.grassParams.textureType == (TEXTURE_TYPE)GrassTextureType.CARPET)
                    exportedMaterialParameter.grassParams = exportedMaterialParameter.grassParams.ConvertToCarpetMaterial();
            }

            // Water settings also start from WaterParams.INVALID so unmapped fields keep defaults;
            // missing colour or wind arrays keep the default colour and direction.
            if (exchangeableMaterial.WaterParameters != null)
            {
                exportedMaterialParameter.waterParams = WaterParams.INVALID;

                if (exchangeableMaterial.WaterParameters.WaterColor?.Length == 3)
                {
                    exportedMaterialParameter.waterParams.WaterColorR =
                        exchangeableMaterial.WaterParameters.WaterColor[0];
                    exportedMaterialParameter.waterParams.WaterColorG =
                        exchangeableMaterial.WaterParameters.WaterColor[1];
                    exportedMaterialParameter.waterParams.WaterColorB =
                        exchangeableMaterial.WaterParameters.WaterColor[2];
                }

                // Example: WindDirection {1, 0} sets X = 1 and Y = 0, while {1, 0, 0} or null is
                // ignored and the INVALID default direction stays.
                if (exchangeableMaterial.WaterParameters.WindDirection?.Length == 2)
                {
                    exportedMaterialParameter.waterParams.WindDirectionX =
                        exchangeableMaterial.WaterParameters.WindDirection[0];
                    exportedMaterialParameter.waterParams.WindDirectionY =
                        exchangeableMaterial.WaterParameters.WindDirection[1];
                }

                exportedMaterialParameter.waterParams.OverrideWindDirection =
                    exchangeableMaterial.WaterParameters.OverrideWindSettings;
                exportedMaterialParameter.waterParams.WaveHeight =
                    exchangeableMaterial.WaterParameters.WaveHeight;
                exportedMaterialParameter.waterParams.WaveScale =
                    exchangeableMaterial.WaterParameters.WaveScale;
                exportedMaterialParameter.waterParams.CausticsIntensity =
                    exchangeableMaterial.WaterParameters.CausticsIntensity;
            }

            // The optional UpgradedBumpToDisplacementHeight argument is not passed, so on the
            // converted material it is always null.
            return new ExportedMaterial(exchangeableMaterial.Name, exportedMaterialParameter,
                exportedMaterialTexture);

            // Fields are overwritten only when a texture is given, so a null texture yields
            // exactly TextureSlotParams.Default; File is copied as is.
            TextureSlotParams MapImportedTextureToTextureSlot(ExchangeableMaterialTexture importedTexture)
            {
                var exportTexture = TextureSlotParams.Default;

                if (importedTexture != null)
                {
                    exportTexture.File = importedTexture.File;

                    // Nine values are passed in order to the nine-argument mat3 constructor; any
                    // other length, null included, stores the UnsetTextureTransformation sentinel,
                    // which ToImportedTexture turns back into null.
                    if (importedTexture.Transformation?.Length == 9)
                        exportTexture.Transformation = new mat3(importedTexture.Transformation[0], importedTexture.Transformation[1], importedTexture.Transformation[2],
                            importedTexture.Transformation[3], importedTexture.Transformation[4], importedTexture.Transformation[5],
                            importedTexture.Transformation[6], importedTexture.Transformation[7], importedTexture.Transformation[8]);
                    else
                        exportTexture.Transformation = TextureTransformationHelper.UnsetTextureTransformation;

                    exportTexture.IsInverted = importedTexture.IsInverted;

                    exportTexture.Brightness = importedTexture.Brightness;
                }

                return exportTexture;
            }
        }

        /// <summary>
        /// Every slot that IsDefined reports as defined but whose transformation is unset gets a
        /// concrete matrix. The diffuse slot gets identity, while the bump, mask and roughness
        /// slots take the diffuse transformation, or identity if it has none. Example: a diffuse
        /// with a scaling matrix and a bump without a transformation both end up using that scaling
        /// matrix; with no defined diffuse, the bump gets identity. Slots with an explicit
        /// transformation and undefined slots are left as they are.
        /// </summary>
        public static ExportedMaterial ConvertToExportedMaterialWithCoercedTransformation(this ExchangeableMaterial exchangeableMaterial)
        {
            var exportedMaterial = exchangeableMaterial.ConvertToExportedMaterial();

            var textureParameter = exportedMaterial.Texture;
            if (textureParameter.DiffuseTexture.IsDefined && textureParameter.DiffuseTexture.Transformation == TextureTransformationHelper.UnsetTextureTransformation)
                textureParameter.DiffuseTexture.Transformation = mat3.Identity;

            CoerceTransformation(ref textureParameter.BumpTexture);
            CoerceTransformation(ref textureParameter.MaskTexture);
            CoerceTransformation(ref textureParameter.RoughnessTexture);

            // textureParameter was read out of the Texture property and edited through ref;
            // assigning it back here is what puts those edits on the returned material.
            exportedMaterial.Texture = textureParameter;

            return exportedMaterial;

            // Reads exportedMaterial.Texture rather than the local textureParameter; because it
            // substitutes identity for an undefined or unset diffuse transformation, it yields the
            // same matrix the diffuse slot was coerced to either way.
            mat3 MaterialDiffuseTextureTransformation() => exportedMaterial.Texture.DiffuseTexture.IsDefined && exportedMaterial.Texture.DiffuseTexture.Transformation != TextureTransformationHelper.UnsetTextureTransformation
                ? exportedMaterial.Texture.DiffuseTexture.Transformation
                : mat3.Identity;

            // Edits the slot in place through ref, and only when it is defined but its
            // transformation is unset.
            void CoerceTransformation(ref TextureSlotParams slot)
            {
                if (slot.IsDefined && slot.Transformation == TextureTransformationHelper.UnsetTextureTransformation)
                    slot.Transformation = MaterialDiffuseTextureTransformation();
            }
        }



        #region Mapping helper functions

        /// <summary>
        /// Any kind not listed, DEFAULT included, keeps the initial MaterialType.DEFAULT; the
        /// result is widened to ulong for the materialType field, which MapMaterialType narrows
        /// back through int.
        /// </summary>
        static ulong MapExchangeableMaterialType(ExchangeableMaterialType materialType)
        {
            var type = MaterialType.DEFAULT;

            switch (materialType)
            {
                case ExchangeableMaterialType.WATER:
                    type = MaterialType.WATER;
                    break;
                case ExchangeableMaterialType.GRASS:
                    type = MaterialType.GRASS;
                    break;
                case ExchangeableMaterialType.FOLIAGE:
                    type = MaterialType.FOLIAGE;
                    break;
                case ExchangeableMaterialType.CLEARCOAT:
                    type = MaterialType.CLEARCOAT;
                    break;
            }

            return (ulong)type;
        }

        static BumpMapKind MapExchangeableBumpMapKind(ExchangeableBumpMapKind bumpMapKind)
        {
            return bumpMapKind switch
            {
                ExchangeableBumpMapKind.NORMAL_MAP => BumpMapKind.NORMAL,
                ExchangeableBumpMapKind.HEIGHT_MAP => BumpMapKind.BUMP,
                ExchangeableBumpMapKind.DISPLACEMENT_MAP => BumpMapKind.DISPLACEMENT,
                _ => BumpMapKind.BUMP,
            };
        }

        /// <summary>
        /// Only CARPET is kept; every other value becomes GRASS, mirroring MapGrassTextureTypeType.
        /// </summary>
        static GrassTextureType MapExchangeableGrassTextureType(ExchangeableGrassTextureType exchangeableGrassTextureType)
        {
            return exchangeableGrassTextureType switch
            {
                ExchangeableGrassTextureType.CARPET => GrassTextureType.CARPET,
                _ => GrassTextureType.GRASS,
            };
        }


        #endregion
    }
}
