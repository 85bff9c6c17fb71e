/*
 * Converts a Revit material and its appearance asset into renderer material and texture
 * parameters. The asset path starts from defaults and asks TryApplyParser for a parser chosen by
 * GetMaterialKey. When no parser matches, it uses the standard conversion and then the node color,
 * and it finishes with ClampBumpAndEmission. The outer ConvertMaterial uses the Revit material's
 * own color and transparency when no asset is given, then adds a mapped diffuse texture and
 * keyword-based opacity. TryApplyTextureSlot and TryApplyMappedTexture read the first connected
 * asset that carries a texture path and build a 3x3 UV matrix from its scale, rotation and offset
 * values.
 */
using Autodesk.Revit.DB;
using Eltador.Materials;
using Eltador.RendererApi;
using GlmSharp;
using System;
using System.Collections.Generic;
using System.Linq;
using AutodeskMaterial = Autodesk.Revit.DB.Material;

namespace MaterialConversion
{
    public partial class MaterialConverter
    {
        /// <summary>
        /// Produces the final result for one material. The base parameters come from either the
        /// Revit material or the asset overload, and the diffuse texture and keyword opacity are
        /// then applied to whichever was built.
        /// </summary>
        private MaterialResult ConvertMaterial(MaterialNode materialNode, ElementSource eltadorMaterial, Document document, AutodeskMaterial autodeskMaterial)
        {
            MaterialResult materialInformation;
            if (eltadorMaterial == null)
            {
                materialInformation = CreateDefaultResult();
                var targetMaterialParameter = materialInformation.Material;
                // The material color is copied only when Revit reports it valid, so an invalid
                // color keeps the default diffuse channels.
                var color = autodeskMaterial.Color;
                if (color != null && color.IsValid)
                {
                    targetMaterialParameter.diffuseColorR = ColorScale.FromByte(color.Red);
                    targetMaterialParameter.diffuseColorG = ColorScale.FromByte(color.Green);
                    targetMaterialParameter.diffuseColorB = ColorScale.FromByte(color.Blue);
                }
                // Revit transparency is a percentage, so a value of 25 gives an opacity of 1 -
                // 25/100 = 0.75.
                targetMaterialParameter.opacity = 1f - autodeskMaterial.Transparency / 100f;
                // Writing the parameters back keeps the edits whether the Material property
                // returns a copy or a shared value.
                materialInformation.Material = targetMaterialParameter;
            }
            else
            {
                materialInformation = ConvertMaterial(materialNode, eltadorMaterial, document);
            }

            // This runs for both branches, so a mapped texture replaces any diffuse texture a
            // parser already set; without a mapping the existing texture is kept.
            var hasDifuseTexture = renderSettings.TryMapTexture(autodeskMaterial, out var textureSlotParams);
            if (hasDifuseTexture)
            {
                var textureParams = materialInformation.Texture;
                textureParams.DiffuseTexture = textureSlotParams;
                materialInformation.Texture = textureParams;
            }

            // Only material type 0 gets keyword opacity; other types keep the opacity computed
            // above.
            if (materialInformation.Material.materialType == 0)
            {
                materialInformation.Material = ApplyKeywordOpacity(autodeskMaterial.Name, materialInformation.Material);
            }
            return materialInformation;
        }

        /// <summary>
        /// Matches the name against keywordFamilies. On a match, opacity is reset to 1 before
        /// KeywordAdjuster edits the parameters; with no match the input is returned unchanged.
        /// </summary>
        private MaterialParameter ApplyKeywordOpacity(string materialName, MaterialParameter materialParameter)
        {
            var knowKeyword = KeywordMatcher.FindKeyword(materialName, keywordFamilies);

            if (knowKeyword != default(MaterialKeywordFamily))
            {
                materialParameter.opacity = 1;
                KeywordAdjuster.SetFamily(ref materialParameter, materialName, keywordFamilies);
            }

            return materialParameter;
        }

        private static MaterialResult CreateDefaultResult()
        {
            var materialInformation = new MaterialResult
            {
                Material = MaterialParameter.Default,
                Texture = TextureParams.Default
            };
            return materialInformation;
        }

        private MaterialResult ConvertMaterial(MaterialNode materialNode, ElementSource eltadorMaterial, Document document)
        {
            // An asset with fewer than two properties is looked up by name in the application's
            // asset library. The lookup's result is used only when exactly one asset matches, so
            // zero or several matches keep the original.
            if (((ElementAccessor)eltadorMaterial).Size < 2)
            {
                var nameFilter = new AssetNameFilter();
                var assets = appContext.GetAssets(document.Application);
                nameFilter.AssetName = ((AssetProperty)eltadorMaterial).Name;
                IList<ElementSource> captureList = ((IEnumerable<ElementSource>)assets).Where(nameFilter.MatchesAssetName).ToList();
                if (captureList.Count == 1)
                {
                    eltadorMaterial = captureList[0];
                }
            }

            // Roughness and imageFade start at 1 rather than their defaults, so a parser that
            // never sets them leaves them at 1.
            var result = MaterialParameter.Default;
            result.roughness = 1f;
            result.imageFade = 1f;

            var textures = TextureParams.Default;

            // A false return means the standard conversion has already run. The node color then
            // overwrites the diffuse channels, and a node transparency of 0.3 sets opacity to 0.7.
            // A transparency of 0 leaves the opacity as the conversion set it.
            if (!TryApplyParser(document, eltadorMaterial, ref result, ref textures))
            {
                if (materialNode != null)
                {
                    var materialNodeColor = materialNode.Color;
                    result.diffuseColorR = ColorScale.FromByte(materialNodeColor.Red);
                    result.diffuseColorG = ColorScale.FromByte(materialNodeColor.Green);
                    result.diffuseColorB = ColorScale.FromByte(materialNodeColor.Blue);

                    if (materialNode.Transparency > 0)
                    {
                        result.opacity = (float)(1 - materialNode.Transparency);
                    }
                }
            }

            // The clamp runs after every path, so parser output and fallback output get the same
            // limits.
            ClampBumpAndEmission(ref textures, ref result);
            return new MaterialResult
            {
                Material = result,
                Texture = textures
            };
        }

        /// <summary>
        /// BuildRenderableMaterial takes the source by ref, so each call can move it on. The loop
        /// stops at the first null result, which is not added, and the array keeps the call order.
        /// </summary>
        public PlacedMaterial[] ConvertAll(ElementSource eltadorMaterial, Document document)
        {
            var placedMaterials = new List<PlacedMaterial>();
            while (true)
            {
                var placedMaterial = BuildRenderableMaterial(ref eltadorMaterial, document);
                if (placedMaterial == null)
                {
                    break;
                }
                placedMaterials.Add(placedMaterial);
            }

            return placedMaterials.ToArray();
        }

        /// <summary>
        /// Picks the parser key in three steps, and the first hit wins. If the first property holds
        /// a string, that string is returned even when no builder has that name.
        /// </summary>
        private string GetMaterialKey(ElementSource eltadorMaterial)
        {
            if (((ElementAccessor)eltadorMaterial)[StringResources.ReadString(7376)] is StringAssetValue scelp)
            {
                return scelp.Value;
            }

            if (((ElementAccessor)eltadorMaterial)[StringResources.ReadString(7397)] is StringAssetValue eme)
            {
                // The value is split on backslashes into at most three parts, so "a\b\c" yields
                // the middle part "b" plus a suffix. That key is used only if a builder exists for
                // it, and a value with fewer than three parts is skipped.
                var emeCatPat = eme.Value?.Split(new[] { '\\' }, 3);
                if (emeCatPat?.Length == 3)
                {
                    string auxName = emeCatPat[1] + StringResources.ReadString(7422);
                    if (builderByName.ContainsKey(auxName))
                    {
                        return auxName;
                    }
                }
            }

            // As a last resort, returns the first builder whose detecting property is present on
            // the asset, in dictionary enumeration order. Null means nothing matched.
            using (var enumerator = builderByName.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    if (((ElementAccessor)eltadorMaterial)[enumerator.Current.Value.DetectingProperty] != null)
                    {
                        return enumerator.Current.Key;
                    }
                }
            }

            return null;
        }

        private bool TryApplyParser(Document document, ElementSource eltadorMaterial, ref MaterialParameter matParams, ref TextureParams textureParams)
        {
            var source = GetMaterialKey(eltadorMaterial);
            // A key naming no builder falls through to the warning and the standard conversion,
            // like a null key.
            if (source != null && builderByName.TryGetValue(source, out var parser))
            {
                parser.Parser.Invoke(document, eltadorMaterial, ref matParams, ref textureParams);
                return true;
            }
            // The whole asset tree is logged before the standard conversion. The method returns
            // false even though the parameters were filled, which lets the caller apply the node
            // color.
            var dump = TreeDumper.Dump(eltadorMaterial);
            Log2.Warn(logger, StringResources.ReadString(7435) + dump);

            ConvertStandardMaterial(document, eltadorMaterial, ref matParams, ref textureParams);
            return false;
        }

        /// <summary>
        /// Without a defined bump texture the bump amount is zeroed; otherwise it is capped at 8,
        /// so 12 becomes 8.
        /// </summary>
        private static void ClampBumpAndEmission(ref TextureParams textureParams, ref MaterialParameter matParams)
        {
            if (!textureParams.BumpTexture.IsDefined)
            {
                matParams.bumpAmount = 0;
            }
            else
            {
                matParams.bumpAmount = Math.Min(matParams.bumpAmount, 8f);
            }

            // A material that emits, meaning any positive color sum together with a positive
            // strength, is forced fully opaque.
            if (matParams.emissiveColorR + matParams.emissiveColorG + matParams.emissiveColorB > 0 &&
                matParams.emissiveStrength > 0)
            {
                matParams.opacity = 1;
            }
        }

        /// <summary>
        /// On failure the ref components are left untouched, so callers keep their previous values.
        /// </summary>
        private bool TryGetColor(AssetProperty appearanceAsset, ref float r, ref float g, ref float b)
        {
            var vector = ColorReader.GetColor(appearanceAsset);
            if (vector.HasValue)
            {
                r = vector.Value.r;
                g = vector.Value.g;
                b = vector.Value.b;
                return true;
            }

            return false;
        }

        private bool TryGetColor(AssetProperty appearanceAsset, ref vec3 colorVec)
        {
            var vector = ColorReader.GetColor(appearanceAsset);
            if (vector.HasValue)
            {
                colorVec = vector.Value;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Scans the connected properties and uses the first asset that has a path string; later
        /// ones are ignored. The method returns false for a null asset or when no asset has a path.
        /// </summary>
        private bool TryApplyTextureSlot(Document document, AssetProperty appearanceAsset, ref TextureSlotParams target)
        {
            if (appearanceAsset == null)
            {
                return false;
            }

            using (var enumerator = appearanceAsset.GetAllConnectedProperties().GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    if (enumerator.Current is ElementSource asset)
                    {
                        var properties = (ElementAccessor)asset;
                        if (properties[StringResources.ReadString(7476)] is StringAssetValue stringAssetProperty)
                        {
                            // The resolver's return value is ignored; target.File holds whatever
                            // the out parameter receives.
                            pathResolver.TryResolvePath(stringAssetProperty.Value, document.PathName, out target.File);

                            // Missing flags default to not inverted and a brightness of 1.
                            target.IsInverted = GetBoolParameter(properties[StringResources.ReadString(7517)]) ?? false;
                            target.Brightness = GetFloatParameter(properties[StringResources.ReadString(7558)]) ?? 1f;

                            // Each scale and offset tries a primary property, then a secondary
                            // one. If both are missing, scale falls back to 1 and offset to 0.
                            var scaleU = GetFloatValue(properties[StringResources.ReadString(7605)])
                                ?? GetFloatValue(properties[StringResources.ReadString(7652)])
                                ?? 1f;

                            var scaleV = GetFloatValue(properties[StringResources.ReadString(7711)])
                                ?? GetFloatValue(properties[StringResources.ReadString(7758)])
                                ?? 1f;

                            var offsetU = GetFloatValue(properties[StringResources.ReadString(7817)])
                                ?? GetFloatValue(properties[StringResources.ReadString(7866)])
                                ?? 0f;
                            var offsetV = GetFloatValue(properties[StringResources.ReadString(7927)])
                                ?? GetFloatValue(properties[StringResources.ReadString(7976)])
                                ?? 0f;

                            // The angle goes through ToRadians before it reaches the matrix and
                            // falls back to 0 when both properties are missing.
                            var angle = AngleConverter.ToRadians(GetFloatParameter(properties[StringResources.ReadString(8037)])
                                ?? GetFloatParameter(properties[StringResources.ReadString(8066)])
                                ?? 0f);

                            var textureTransformationMatrix = MatrixFactory.UvTransform(scaleU, scaleV, angle);
                            // The offset is multiplied by the same matrix as a point with w=1. Its
                            // negated xy becomes the third column, and the first two columns keep
                            // the scale and rotation.
                            var offset = textureTransformationMatrix * new vec3(offsetU, offsetV, 1);
                            target.Transformation = new mat3(textureTransformationMatrix.Column0, textureTransformationMatrix.Column1, new vec3(-offset.xy, 1));
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Reads a bump or normal map from the first asset that has a path property; assets without
        /// one are skipped. An unrecognised lighting toggle returns false at once without trying
        /// later assets.
        /// </summary>
        private bool TryApplyMappedTexture(Document document, AssetProperty appearanceAsset, ref TextureSlotParams target, ref float amount, ref MappingMode textureSetting)
        {
            if (appearanceAsset == null)
            {
                return false;
            }

            using (var enumerator = appearanceAsset.GetAllConnectedProperties().GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    if (enumerator.Current is ElementSource asset)
                    {
                        var properties = (ElementAccessor)asset;
                        if (!(properties[StringResources.ReadString(8107)] is StringAssetValue dstring))
                        {
                            continue;
                        }
                        // A missing toggle falls back to default(LightingToggle) rather than
                        // failing.
                        var setting = GetEnumParameter<LightingToggle>(properties[StringResources.ReadString(8136)]) ?? default(LightingToggle);
                        switch (setting)
                        {
                            case LightingToggle.Off:
                                // In bump mode the value is multiplied by 60, so 0.1 becomes 6. A
                                // missing value makes the product null, which the fallback turns
                                // into 1.
                                amount = (GetFloatValue(properties[StringResources.ReadString(8161)]) * 12f * 5f) ?? 1f;
                                textureSetting = MappingMode.Bump;
                                break;
                            case LightingToggle.On:
                                // In normal mode the value is divided by 2.5, so 2 becomes 0.8. A
                                // missing value uses 1 and gives 0.4.
                                amount = (GetFloatParameter(properties[StringResources.ReadString(8188)]) ?? 1f) / 2.5f;
                                textureSetting = MappingMode.Normal;
                                break;
                            default:
                                return false;
                        }

                        pathResolver.TryResolvePath(dstring.Value, document.PathName, out target.File);
                        // Mapped textures are never inverted, always have a brightness of 1, and
                        // read only the primary scale, offset and angle properties.
                        target.IsInverted = false;
                        target.Brightness = 1;

                        var scaleU = GetFloatValue(properties[StringResources.ReadString(7605)]) ?? 1f;
                        var scaleV = GetFloatValue(properties[StringResources.ReadString(7711)]) ?? 1f;

                        var offsetU = GetFloatValue(properties[StringResources.ReadString(7817)]) ?? 0f;
                        var offsetV = GetFloatValue(properties[StringResources.ReadString(7927)]) ?? 0f;

                        var rotateWAngle = AngleConverter.ToRadians(GetFloatParameter(properties[StringResources.ReadString(8037)]) ?? 0f);

                        var uvTransform = MatrixFactory.UvTransform(scaleU, scaleV, rotateWAngle);
                        var offset = uvTransform * new vec3(offsetU, offsetV, 1);
                        target.Transformation = new mat3(uvTransform.Column0, uvTransform.Column1, new vec3(-offset.xy, 1));

                        return true;
                    }
                }
            }

            return false;
        }
    }
}
