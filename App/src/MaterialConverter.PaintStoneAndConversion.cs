/*
 * Turns a Revit Material into an EltadorMaterial, either from its plain graphics colour and
 * transparency or from an appearance asset, and fills renderer settings for glass, paint and stone
 * appearance types. ConvertMaterial resolves the asset, preferring the one converted from the
 * render node over the one on the material's appearance element, then hands off to
 * ConvertMaterialWithMode. The per-type methods write into a MaterialParameter and TextureParams
 * passed by ref, so their settings land directly in the caller's values. After conversion, a
 * material whose type is still zero can be switched to grass settings based on its name.
 */
using Autodesk.Revit.DB;
using Eltador.RendererApi;
using Eltador.Materials;
using GlmSharp;
using System;

namespace App
{
    public partial class MaterialConverter
    {
        /// <summary>
        /// Glass starts at opacity 0.2. If the tint colour can't be read, tint and diffuse colour
        /// keep whatever the caller passed in.
        /// </summary>
        private void ApplyGlassMaterial2(Document mConvertedDoc, AppearanceAsset schema, ref MaterialParameter material, ref TextureParams textures)
        {
            ElementAccessor properties = schema;
            material.opacity = 0.2f;
            var tintColor = vec3.Zero;
            if (TryReadColor(properties[EmbeddedStrings.GetString(15470)], ref tintColor))
            {
                // The gamma exponent falls back to 1 when its property has no float, and the same
                // exponent is applied to all three channels.
                var tintColorAlpha = new GammaSettings { exponent = ReadFloatAlternate(properties[EmbeddedStrings.GetString(15505)]) ?? 1f };
                material.tintColorR = material.diffuseColorR = ApplyGamma(tintColor.r, ref tintColorAlpha); 
                material.tintColorG = material.diffuseColorG = ApplyGamma(tintColor.g, ref tintColorAlpha); 
                material.tintColorB = material.diffuseColorB = ApplyGamma(tintColor.b, ref tintColorAlpha);
            }
            // Refraction defaults to 1 when the property holds no float.
            material.refraction = ReadFloat(properties[EmbeddedStrings.GetString(15546)]) ?? 1f;
            if (TryApplyTextureSlot(mConvertedDoc, properties[EmbeddedStrings.GetString(14895)], ref textures.RoughnessTexture))
            {
                //If Reflectivity Texture is set, we need our roughness to stay at 1
                material.roughness = 1;
            }
            else
            {
                // This is the same property key tried as a texture above; when it holds no
                // texture, its plain value becomes roughness, defaulting to 1.
                material.roughness = ReadFloat(properties[EmbeddedStrings.GetString(14895)]) ?? 1f;
            }
            // The helper receives bump amount and kind by ref, so it can set them together with
            // the bump texture.
            TryApplyNodeTexture(mConvertedDoc, properties[EmbeddedStrings.GetString(14951)], ref textures.BumpTexture, ref material.bumpAmount, ref material.bumpMapKind);
            var test = TryApplyTextureSlot(mConvertedDoc, properties[EmbeddedStrings.GetString(14980)], ref textures.MaskTexture);
        }

        /// <summary>
        /// Paint reads one property both as a colour and as a texture slot. Its final roughness
        /// comes from the finish type, not from the 0.2 set first.
        /// </summary>
        private void ApplyPaintMaterial(Document mConvertedDoc, AppearanceAsset schema, ref MaterialParameter material, ref TextureParams textures)
        {
            ElementAccessor properties = schema;
            material.roughness = 0.2f;
            ReadOptional<AssetParameterType>(properties[EmbeddedStrings.GetString(15577)]);
            var specularColor = properties[EmbeddedStrings.GetString(15602)];
            TryReadColor(specularColor, ref material.diffuseColorR, ref material.diffuseColorG, ref material.diffuseColorB);
            // A texture found on the colour property sets imageFade to 1; the colour read above is
            // kept either way.
            if (TryApplyTextureSlot(mConvertedDoc, specularColor, ref textures.DiffuseTexture))
            {
                material.imageFade = 1;
            }
            var shinyType = ReadOptional<EmissiveMode>(properties[EmbeddedStrings.GetString(15629)]);
            // Glossy gives 0.1, SemiGloss 0.4 and Satin 0.7; any other or missing finish falls
            // back to 0.2.
            material.roughness = ToRoughness(shinyType) ?? 0.2f;
            // A missing bump type counts as None. Detailed also loads a bump texture, and any
            // non-None type reads the amount, defaulting to 0.
            var bumpType = ReadOptional<BumpMode3>(properties[EmbeddedStrings.GetString(15668)]) ?? BumpMode3.None;
            if (bumpType == BumpMode3.Detailed)
            {
                TryApplyTextureSlot(mConvertedDoc, properties[EmbeddedStrings.GetString(15693)], ref textures.BumpTexture);
            }
            if (bumpType != BumpMode3.None)
            {
                material.bumpAmount = ReadFloat(properties[EmbeddedStrings.GetString(15726)]) ?? 0f;
            }
            // Only an explicit true enables this second bump source. When its texture loads, it
            // replaces BumpTexture and its own amount replaces bumpAmount.
            if (ReadBool(properties[EmbeddedStrings.GetString(15765)]) == true)
            {
                if (TryApplyTextureSlot(mConvertedDoc, properties[EmbeddedStrings.GetString(15796)], ref textures.BumpTexture))
                {
                    material.bumpAmount = ReadFloat(properties[EmbeddedStrings.GetString(15835)]) ?? 0f;
                }
            }
            // The tint is applied last, after every colour read above.
            ApplyTintColor(schema, ref material);
        }

        /// <summary>
        /// Returns null for any other value, including a null input, so each caller chooses its own
        /// default.
        /// </summary>
        private static float? ToRoughness(EmissiveMode? shinyType)
        {
            switch (shinyType)
            {
                case EmissiveMode.Glossy:
                    return 0.1f;
                case EmissiveMode.SemiGloss:
                    return 0.4f;
                case EmissiveMode.Satin:
                    return 0.7f;
            }
            return null;
        }

        /// <summary>
        /// Stone starts at roughness 0.8 and specular 0.4. The colour property doubles as the
        /// diffuse texture slot, as in paint.
        /// </summary>
        private void ApplyStoneMaterial(Document mConvertedDoc, AppearanceAsset schema, ref MaterialParameter material, ref TextureParams textures)
        {
            ElementAccessor properties = schema;
            material.roughness = 0.8f;
            material.specular = 0.4f;
            var diffuseColor = properties[EmbeddedStrings.GetString(15880)];
            var test = TryReadColor(diffuseColor, ref material.diffuseColorR, ref material.diffuseColorG, ref material.diffuseColorB);
            if (TryApplyTextureSlot(mConvertedDoc, diffuseColor, ref textures.DiffuseTexture))
            {
                material.imageFade = 1;
            }
            var genericGlossyType = ReadOptional<AlignmentMode>(properties[EmbeddedStrings.GetString(15909)]);
            // Unfinished gives 0.95, Matte 0.9 and Glossy 0.8; anything else keeps 0.8.
            material.roughness = ToRoughness(genericGlossyType) ?? 0.8f;
            var metalness = ReadOptional<ShadingModel>(properties[EmbeddedStrings.GetString(15942)]);
            // Only Custom reads the bump slot. The amount is read even if no texture loaded, and
            // it defaults to 0.
            if (metalness == ShadingModel.Custom)
            {
                var test2 = TryApplyTextureSlot(mConvertedDoc, properties[EmbeddedStrings.GetString(15973)], ref textures.BumpTexture);
                material.bumpAmount = ReadFloat(properties[EmbeddedStrings.GetString(16008)]) ?? 0f;
            }
            var reliefType = ReadOptional<ProjectionType>(properties[EmbeddedStrings.GetString(16049)]);
            if (reliefType == ProjectionType.Custom)
            {
                var reliefTexture = default(TextureSlotParams);
                TryApplyTextureSlot(mConvertedDoc, properties[EmbeddedStrings.GetString(16088)], ref reliefTexture);
            }
            ApplyTintColor(schema, ref material);
        }

        /// <summary>
        /// This overload is chosen by the argument's type, so stone finishes and paint finishes map
        /// to different tables.
        /// </summary>
        private static float? ToRoughness(AlignmentMode? finishType)
        {
            switch (finishType)
            {
                case AlignmentMode.Unfinished:
                    return 0.95f;
                case AlignmentMode.Matte:
                    return 0.9f;
                case AlignmentMode.Glossy:
                    return 0.8f;
            }
            return null;
        }

        /// <summary>
        /// The node is optional. Without it, only the asset from the material's appearance element
        /// is used. If no asset is found at all, the result falls back to graphics colour.
        /// </summary>
        public EltadorMaterial ConvertMaterial(Material material, MaterialSelection selection, MaterialNode node = null)
        {
            Document document = material.Document;
            AppearanceAsset nodeAsset = node != null ? assetConverter.ConvertNode(node) : null;
            var assetElement = document.GetElement(material.AppearanceAssetId) as AppearanceAssetElement;
            AppearanceAsset elementAsset = assetElement != null ? assetConverter.ConvertElement(assetElement) : null;
            // The warning is logged only when both assets exist and differ. The node's asset still
            // wins.
            if (nodeAsset != null && elementAsset != null && AreAssetsDifferent(nodeAsset, elementAsset))
            {
                LogWriter.Warn(errorLog, string.Format(EmbeddedStrings.GetString(16119), material.Id, material.Name));
            }
            return ConvertMaterialWithMode(node, nodeAsset ?? elementAsset, document, material, selection);
        }

        /// <summary>
        /// Name and node type are compared first. The one string property then reads as null when
        /// it is missing or not a CharNode, so two missing values count as equal.
        /// </summary>
        private static bool AreAssetsDifferent(AppearanceAsset first, AppearanceAsset second)
        {
            ElementAccessor firstProperties = first;
            ElementAccessor secondProperties = second;
            AssetNode firstNode = first;
            AssetNode secondNode = second;
            if (firstProperties.Name != secondProperties.Name || firstNode.Type != secondNode.Type)
            {
                return true;
            }
            string firstTexture = (firstProperties[EmbeddedStrings.GetString(16230)] as CharNode)?.Value;
            string secondTexture = (secondProperties[EmbeddedStrings.GetString(16230)] as CharNode)?.Value;
            return firstTexture != secondTexture;
        }

        private EltadorMaterial ConvertMaterialWithMode(MaterialNode node, AppearanceAsset asset, Document document, Material material, MaterialSelection selection)
        {
            EltadorMaterial result;
            // A null asset forces this path even when Appearance was requested.
            if (selection == MaterialSelection.Graphics || asset == null)
            {
                result = CreateEmptyMaterialInfo();
                MaterialParameter parameters = result.Material;
                Color color = material.Color;
                if (color != null && color.IsValid)
                {
                    // Revit channels are 0–255, so they are scaled to 0–1; for example, 128
                    // becomes about 0.502.
                    parameters.diffuseColorR = color.Red / 255f;
                    parameters.diffuseColorG = color.Green / 255f;
                    parameters.diffuseColorB = color.Blue / 255f;
                }
                // Transparency is a percentage. For example, 30 gives an opacity of 0.7, and 0
                // gives a fully opaque 1.
                parameters.opacity = 1f - material.Transparency / 100f;
                result.Material = parameters;
            }
            else if (selection == MaterialSelection.Appearance)
            {
                result = BuildMaterial(node, asset, document);
            }
            else
            {
                // Any other selection throws, but only when an asset exists, because a null asset
                // already took the first branch.
                throw new ArgumentOutOfRangeException(EmbeddedStrings.GetString(16253));
            }
            // Grass settings are considered only when no material type has been set yet.
            if (result.Material.materialType == 0ul)
            {
                result.Material = ApplyGrassParams(material.Name, result.Material);
            }
            return result;
        }

        /// <summary>
        /// Grass-family names get type 1, full opacity and default grass settings. The keywords are
        /// then tested in the order Grass, Garden, Field, and the first match wins.
        /// </summary>
        private MaterialParameter ApplyGrassParams(string familyName, MaterialParameter material)
        {
            if (MaterialKeywords.GetEltadorFamily(familyName) == MaterialKeywordFamily.Grass)
            {
                material.materialType = 1ul;
                material.opacity = 1f;
                material.grassParams = GrassParams.Default;
                if (MaterialKeywords.ContainsAny(familyName, new[] { KeywordId.Grass }))
                {
                    material.grassParams = GrassParams.Grass;
                } 
                else if (MaterialKeywords.ContainsAny(familyName, new[] { KeywordId.Garden }))
                {
                    material.grassParams = GrassParams.Garden;
                }
                else if (MaterialKeywords.ContainsAny(familyName, new[] { KeywordId.Field }))
                {
                    material.grassParams = GrassParams.Field;
                }
            }
            return material;
        }

        /// <summary>
        /// Each call builds a fresh result from the default material and texture settings.
        /// </summary>
        private static EltadorMaterial CreateEmptyMaterialInfo() => new EltadorMaterial
        {
            Material = MaterialParameter.Default,
            Texture = TextureParams.Default
        };
    }
}
