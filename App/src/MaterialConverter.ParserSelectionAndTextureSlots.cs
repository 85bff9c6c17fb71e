/*
 * Turns Revit appearance assets into renderer material and texture parameters. BuildMaterial may
 * first swap a shallow asset for a single library asset with the same original name. It then picks
 * a parser from parameterMap through GetParserKey and runs it, or logs the asset tree and applies
 * the standard material. It finishes by normalising bump and opacity in ClampBump. The
 * texture-slot helpers read a connected texture asset's file, scale, offset and rotation into a
 * 3x3 UV transform, which the parsers can use. Colour and tint helpers change the material
 * channels in place.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Eltador.RendererApi;
using GlmSharp;

namespace App
{
    public partial class MaterialConverter
    {
        /// <summary>
        /// The asset swap only happens when exactly one library asset matches the name; with zero
        /// or several matches the original asset is kept. The material starts from defaults with
        /// roughness and imageFade set to 1 before any parser runs.
        /// </summary>
        private EltadorMaterial BuildMaterial(MaterialNode materialNode, AppearanceAsset asset, Document doc)
        {
            if (((ElementAccessor)asset).AssetDepth < 2)
            {
                NameFilter filter = new NameFilter();
                ElementSet2 assets = assetConverter.GetAppearanceAssets(doc.Application);
                filter.targetName = ((AssetNode)asset).OriginalName;

                var candidates = ((IEnumerable<AppearanceAsset>)assets).Where(filter.MatchesName).ToList();

                if (candidates.Count == 1)
                    asset = candidates[0];
            }

            MaterialParameter material = MaterialParameter.Default;
            material.roughness = 1f;
            material.imageFade = 1f;
            TextureParams texture = TextureParams.Default;

            // The node colour is used only when no parser matched, after ApplyStandardMaterial has
            // run, so it overwrites that diffuse. For example, a red channel of 128 becomes about
            // 0.502.
            if (!TryApplyParser(doc, asset, ref material, ref texture) && materialNode != null)
            {
                var color = materialNode.Color;
                material.diffuseColorR = color.Red / 255.0f;
                material.diffuseColorG = color.Green / 255.0f;
                material.diffuseColorB = color.Blue / 255.0f;

                // Opacity is the inverse of transparency, so 0.25 gives 0.75. A transparency of 0
                // leaves the opacity the parser set.
                if (materialNode.Transparency > 0)
                    material.opacity = (float)(1 - materialNode.Transparency);
            }

            // This runs on both paths, so the bump and emissive rules always hold on the returned
            // material.
            ClampBump(ref texture, ref material);

            return new EltadorMaterial
            {
                Material = material,
                Texture = texture
            };
        }

        /// <summary>
        /// Calls BuildMaterialEntry repeatedly, passing the asset by ref so each call can move it
        /// along, and stops at the first null. The slots keep the order they were produced in.
        /// </summary>
        public MaterialAssignment[] ReadTextureSlots(AppearanceAsset asset, Document doc)
        {
            List<MaterialAssignment> textureSlots = new List<MaterialAssignment>();
            while (true)
            {
                var textureSlot = BuildMaterialEntry(ref asset, doc);
                if (textureSlot == null)
                    break;

                textureSlots.Add(textureSlot);
            }

            return textureSlots.ToArray();
        }

        /// <summary>
        /// Tries three sources in order. First an explicit key property, then a key built from a
        /// path property, then the first parameterMap entry whose detecting property exists on the
        /// asset. Returns null when none applies.
        /// </summary>
        private string GetParserKey(AppearanceAsset asset)
        {
            var properties = (ElementAccessor)asset;

            if (properties[EmbeddedStrings.GetString(16288)] is CharNode keyNode)
                return keyNode.Value;

            if (properties[EmbeddedStrings.GetString(16309)] is CharNode pathNode)
            {
                // The split is limited to three parts, so "a\b\c\d" gives "a", "b" and "c\d". A
                // path with fewer than two backslashes produces no key here.
                string[] parts = pathNode.Value.Split(new[] { '\\' }, 3);
                if (parts.Length == 3)
                {
                    // The middle segment plus a fixed suffix must already be a parameterMap key,
                    // or the lookup falls through to the detection scan.
                    string key = parts[1] + EmbeddedStrings.GetString(16334);
                    if (parameterMap.ContainsKey(key))
                        return key;
                }
            }

            // When several detecting properties are present, the winner depends on the
            // dictionary's enumeration order.
            foreach (var entry in parameterMap)
            {
                if (properties[entry.Value.DetectingProperty] != null)
                    return entry.Key;
            }

            return null;
        }

        /// <summary>
        /// Returns true only when a mapped parser ran. On false the standard material has already
        /// been applied, and the asset tree has been logged for diagnosis.
        /// </summary>
        private bool TryApplyParser(Document doc, AppearanceAsset asset, ref MaterialParameter materialParameter,
            ref TextureParams textureParams)
        {
            string key = GetParserKey(asset);
            if (key != null && parameterMap.TryGetValue(key, out var mapping))
            {
                mapping.Parser(doc, asset, ref materialParameter, ref textureParams);
                return true;
            }

            string assetDump = TreeDumper.Dump(asset);
            LogWriter.Info(errorLog, string.Format(EmbeddedStrings.GetString(16347), assetDump));

            ApplyStandardMaterial(doc, asset, ref materialParameter, ref textureParams);
            return false;
        }

        /// <summary>
        /// The emissive check needs both a positive colour sum and a positive strength before it
        /// forces full opacity.
        /// </summary>
        private static void ClampBump(ref TextureParams texture, ref MaterialParameter material)
        {
            // Without a bump texture the amount is zeroed, so a parser's leftover value has no
            // effect.
            if (!texture.BumpTexture.IsDefined)
            {
                material.bumpAmount = 0.0f;
            }
            else
            {
                // Limit how strong the bump effect can be.
                // Too strong bump effect leads to weird shading.
                material.bumpAmount = Math.Min(material.bumpAmount, 8f);
            }

            if (material.emissiveColorR + material.emissiveColorG + material.emissiveColorB > 0 &&
                material.emissiveStrength > 0)
            {
                material.opacity = 1;
            }
        }

        /// <summary>
        /// On failure the out channels are left untouched, so callers keep their previous values.
        /// </summary>
        private bool TryReadColor(AssetNode node, ref float r, ref float g, ref float b)
        {
            var color = AssetValueReader.ReadColor(node);
            if (!color.HasValue) return false;

            r = color.Value.r;
            g = color.Value.g;
            b = color.Value.b;
            return true;
        }

        private bool TryReadColor(AssetNode node, ref vec3 value)
        {
            var color = AssetValueReader.ReadColor(node);
            if (!color.HasValue) return false;

            value = color.Value;
            return true;
        }

        /// <summary>
        /// Only the first connected child that is an appearance asset with the texture-path string
        /// is used. The method returns as soon as that child is applied, and false means no child
        /// qualified.
        /// </summary>
        private bool TryApplyTextureSlot(Document doc, AssetNode node, ref TextureSlotParams textureSlotParams)
        {
            if (node == null)
                return false;

            foreach (var child in node.GetConnectedProperties())
            {
                if (!(child is AppearanceAsset asset))
                    continue;

                var properties = (ElementAccessor)asset;
                if (!(properties[EmbeddedStrings.GetString(16394)] is CharNode textureNode))
                    continue;

                materialSource.Parse(textureNode.Value, doc.PathName, out textureSlotParams.File);

                textureSlotParams.IsInverted = ReadBool(properties[EmbeddedStrings.GetString(16435)]) ?? false;
                textureSlotParams.Brightness = ReadFloat(properties[EmbeddedStrings.GetString(16476)]) ?? 1f;

                // Each of scale and offset tries a primary property, then an alternate, then a
                // neutral default: scale 1, offset 0.
                float scaleU = ReadFloatAlternate(properties[EmbeddedStrings.GetString(16523)])
                               ?? ReadFloatAlternate(properties[EmbeddedStrings.GetString(16570)])
                               ?? 1f;
                float scaleV = ReadFloatAlternate(properties[EmbeddedStrings.GetString(16629)])
                               ?? ReadFloatAlternate(properties[EmbeddedStrings.GetString(16676)])
                               ?? 1f;
                float offsetU = ReadFloatAlternate(properties[EmbeddedStrings.GetString(16735)])
                                ?? ReadFloatAlternate(properties[EmbeddedStrings.GetString(16784)])
                                ?? 0f;
                float offsetV = ReadFloatAlternate(properties[EmbeddedStrings.GetString(16845)])
                                ?? ReadFloatAlternate(properties[EmbeddedStrings.GetString(16894)])
                                ?? 0f;
                float rotationValue = ReadFloat(properties[EmbeddedStrings.GetString(16955)])
                                      ?? ReadFloat(properties[EmbeddedStrings.GetString(16984)])
                                      ?? 0f;
                // Math.Cos and Math.Sin below take radians, so the converted value is used as
                // radians.
                double rotation = AngleMath.ConvertAngle(rotationValue);

                // The scale is inverted because a larger texture size means fewer repeats per UV
                // unit. A scaleU of 2 gives 0.5.
                vec2 scaleInverted = new vec2(1f / scaleU, 1f / scaleV);

                mat3 scaleMatrix = new mat3(new vec3(scaleInverted.x, 0f, 0f), new vec3(0f, scaleInverted.y, 0f), new vec3(0f, 0f, 1f));
                mat3 rotationMatrix = new mat3(
                    new vec3((float)Math.Cos(rotation), (float)Math.Sin(rotation), 0f),
                    new vec3(-1f * (float)Math.Sin(rotation), (float)Math.Cos(rotation), 0f),
                    new vec3(0f, 0f, 1f));
                mat3 transformation = scaleMatrix * rotationMatrix;

                // The offset is pushed through the same scale and rotation, then negated into the
                // third column. With scale (2,4), no rotation and offset (1,1), the third column
                // is (-0.5,-0.25,1).
                vec3 offset = transformation * new vec3(offsetU, offsetV, 1f);

                textureSlotParams.Transformation =
                    new mat3(
                        transformation.Column0,
                        transformation.Column1,
                        new vec3(-offset.xy, 1f));
                return true;
            }

            return false;
        }

        /// <summary>
        /// Same UV transform as TryApplyTextureSlot, but only the primary scale, offset and
        /// rotation properties are read, and inversion and brightness are fixed. It also sets the
        /// bump amount and kind from the texture mode.
        /// </summary>
        private bool TryApplyNodeTexture(Document doc, AssetNode node, ref TextureSlotParams textureSlotParams,
            ref float bumpAmount, ref BumpMapKind bumpMapKind)
        {
            if (node == null)
                return false;

            foreach (var child in node.GetConnectedProperties())
            {
                if (!(child is AppearanceAsset asset))
                    continue;

                var properties = (ElementAccessor)asset;
                if (!(properties[EmbeddedStrings.GetString(17025)] is CharNode textureNode))
                    continue;

                TextureMode mode = ReadOptional<TextureMode>(properties[EmbeddedStrings.GetString(17054)])
                                   ?? default(TextureMode);
                // A mode other than the two handled ones returns false at once, without trying
                // further children and without touching bumpAmount or bumpMapKind.
                switch (mode)
                {
                    case TextureMode.Millimeters:
                        // The nullable product is null when the property is missing, so the
                        // fallback is 1 rather than 12. A value of 0.5 gives 6.
                        bumpAmount = ReadFloatAlternate(properties[EmbeddedStrings.GetString(17079)]) * 12f ?? 1f;
                        bumpMapKind = BumpMapKind.Millimeters;
                        break;
                    case TextureMode.Fraction:
                        bumpAmount = ReadFloat(properties[EmbeddedStrings.GetString(17106)]) ?? 1f;
                        bumpMapKind = BumpMapKind.Fraction;
                        break;
                    default:
                        return false;
                }

                materialSource.Parse(textureNode.Value, doc.PathName, out textureSlotParams.File);
                textureSlotParams.IsInverted = false;
                textureSlotParams.Brightness = 1.0f;

                float scaleU = ReadFloatAlternate(properties[EmbeddedStrings.GetString(16523)]) ?? 1f;
                float scaleV = ReadFloatAlternate(properties[EmbeddedStrings.GetString(16629)]) ?? 1f;
                float offsetU = ReadFloatAlternate(properties[EmbeddedStrings.GetString(16735)]) ?? 0f;
                float offsetV = ReadFloatAlternate(properties[EmbeddedStrings.GetString(16845)]) ?? 0f;
                double rotation = AngleMath.ConvertAngle(ReadFloat(properties[EmbeddedStrings.GetString(16955)]) ?? 0f);

                vec2 scaleInverted = new vec2(1f / scaleU, 1f / scaleV);

                mat3 scaleMatrix = new mat3(new vec3(scaleInverted.x, 0f, 0f), new vec3(0f, scaleInverted.y, 0f), new vec3(0f, 0f, 1f));
                mat3 rotationMatrix = new mat3(
                    new vec3((float)Math.Cos(rotation), (float)Math.Sin(rotation), 0f),
                    new vec3(-1f * (float)Math.Sin(rotation), (float)Math.Cos(rotation), 0f),
                    new vec3(0f, 0f, 1f));
                mat3 transformation = scaleMatrix * rotationMatrix;

                vec3 offset = transformation * new vec3(offsetU, offsetV, 1f);

                textureSlotParams.Transformation =
                    new mat3(
                        transformation.Column0,
                        transformation.Column1,
                        new vec3(-offset.xy, 1f));
                return true;
            }

            return false;
        }

        /// <summary>
        /// Does nothing unless the enable flag reads true. A missing colour also leaves the
        /// material unchanged.
        /// </summary>
        private void ApplyTintColor(AppearanceAsset asset, ref MaterialParameter material)
        {
            var properties = (ElementAccessor)asset;
            if (!(ReadBool(properties[EmbeddedStrings.GetString(17145)]) ?? false))
                return;

            vec3 tint = vec3.Zero;
            if (TryReadColor(properties[EmbeddedStrings.GetString(17182)], ref tint))
            {
                // Tinting multiplies rather than replaces, so a diffuse of 0.8 with a tint of 0.5
                // becomes 0.4. The same factor is applied to the tint channels.
                MultiplyColor(tint, ref material.diffuseColorR, ref material.diffuseColorG, ref material.diffuseColorB);
                MultiplyColor(tint, ref material.tintColorR, ref material.tintColorG, ref material.tintColorB);
            }
        }

        private void MultiplyColor(vec3 color, ref float r, ref float g, ref float b)
        {
            r = r * color.r;
            g = g * color.g;
            b = b * color.b;
        }

        /// <summary>
        /// Thin wrapper so the parsers can call AssetValueReader without qualifying it.
        /// </summary>
        private static T? ReadOptional<T>(AssetNode node) where T : struct
        {
            return AssetValueReader.ReadOptional<T>(node);
        }

        private static int? ReadOptionalInt(AssetNode node)
        {
            return AssetValueReader.ReadOptionalInt(node);
        }
    }
}
