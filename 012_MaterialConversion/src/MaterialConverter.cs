/*
 * Converts a Revit material's appearance data into renderer material parameters and texture slots.
 * The constructor builds a table from resource-string keys to DetectionRule entries, each pairing
 * a handler with a second resource string. Handlers share one signature: they read values from a
 * MaterialAsset and write the results in place through the ref MaterialParameter and TextureParams
 * arguments. The public ConvertMaterial chooses between the render-node asset and the material's
 * appearance asset, reports when both exist and differ, and hands the chosen asset to a
 * four-argument ConvertMaterial overload.
 */
using Autodesk.Revit.DB;
using Eltador.Materials;
using System.Collections.Generic;
using MaterialParameter = Eltador.RendererApi.MaterialParameter;
using TextureParams = Eltador.RendererApi.TextureParams;
using TextureSlotParams = Eltador.RendererApi.TextureSlotParams;

namespace MaterialConversion
{
    /// <summary>
    /// Service that handles material conversion to the renderer
    /// </summary>
    public partial class MaterialConverter
    {
        private readonly PathResolver pathResolver;
        private readonly Logger logger;
        private readonly ApplicationContext appContext;
        private readonly MaterialTextureMapper renderSettings;
        /// <summary>
        /// Filled once in the constructor from a collection initializer, which adds entries one by
        /// one, so a repeated key would throw ArgumentException when the converter is built.
        /// </summary>
        private readonly Dictionary<string, DetectionRule> builderByName;

        private static readonly MaterialKeywordFamily[] keywordFamilies = new[] { MaterialKeywordFamily.Paint, MaterialKeywordFamily.Wallpaint };

        public MaterialConverter(PathResolver pathResolver, Logger logger, ApplicationContext appContext, MaterialTextureMapper renderSettings)
        {
            this.pathResolver = pathResolver;
            this.logger = logger;
            this.appContext = appContext;
            this.renderSettings = renderSettings;
            // For several entries the second string is the same resource the handler reads first:
            // 6725 for ApplySmoothSurface and 7003 for ApplyRoughSurface.
            builderByName = new Dictionary<string, DetectionRule>
            {
                { StringResources.ReadString(13881), new DetectionRule(ApplySmoothSurface, StringResources.ReadString(6725)) },
                { StringResources.ReadString(13908), new DetectionRule(ApplyRoughSurface, StringResources.ReadString(7003)) },
                { StringResources.ReadString(13937), new DetectionRule(ConvertStandardMaterial, StringResources.ReadString(9055)) },
                { StringResources.ReadString(13964), new DetectionRule(ConvertGlassMaterial, StringResources.ReadString(9861)) },
                { StringResources.ReadString(13991), new DetectionRule(ConvertPaintMaterial, StringResources.ReadString(10041)) },
                { StringResources.ReadString(14020), new DetectionRule(ApplyDefaultMaterial, StringResources.ReadString(10418)) },
                { StringResources.ReadString(14053), new DetectionRule(ApplyPolishedMaterial, StringResources.ReadString(10629)) },
                { StringResources.ReadString(14092), new DetectionRule(ApplyMetalMaterial2, StringResources.ReadString(11345)) },
                { StringResources.ReadString(14115), new DetectionRule(ApplyMetalMaterial, StringResources.ReadString(11773)) },
                { StringResources.ReadString(14140), new DetectionRule(ApplyPlasticMaterial, StringResources.ReadString(11841)) },
                { StringResources.ReadString(14177), new DetectionRule(ApplyGlassMaterial, StringResources.ReadString(12228)) },
                { StringResources.ReadString(14214), new DetectionRule(ApplyBrushedMetalMaterial, StringResources.ReadString(12456)) },
                { StringResources.ReadString(14251), new DetectionRule(ApplyMetal, StringResources.ReadString(12640)) },
                { StringResources.ReadString(14284), new DetectionRule(ApplyEmissiveMaterial, StringResources.ReadString(12657)) },
                { StringResources.ReadString(14319), new DetectionRule(ApplyTransparentMaterial, StringResources.ReadString(12917)) },
                { StringResources.ReadString(14364), new DetectionRule(ApplyGlassMaterial2, StringResources.ReadString(13024)) },
                { StringResources.ReadString(14397), new DetectionRule(ApplyRoughMaterial, StringResources.ReadString(13404)) },
                { StringResources.ReadString(14420), new DetectionRule(ApplyStandardMaterial, StringResources.ReadString(13650)) },
                { StringResources.ReadString(14451), new DetectionRule(ApplyWaterMaterial, StringResources.ReadString(13757)) }
            };
        }

        /// <summary>
        /// Starts from smooth defaults and overrides them from the asset. Later steps can overwrite
        /// earlier ones, so their order decides which bump values are kept.
        /// </summary>
        private void ApplySmoothSurface(Document document, MaterialAsset asset, ref MaterialParameter material, ref TextureParams textures)
        {
            // The gloss mapping below overwrites this value and falls back to the same 0.2, so the
            // result is 0.2 whenever the level is missing or unmapped.
            material.roughness = 0.2f;

            NamedAsset diffuse = asset[StringResources.ReadString(6725)];
            TryGetColor(diffuse, ref material.diffuseColorR, ref material.diffuseColorG, ref material.diffuseColorB);
            // imageFade becomes 1.0 only when the diffuse texture slot was applied. Otherwise it
            // keeps its incoming value.
            if (TryApplyTextureSlot(document, diffuse, ref textures.DiffuseTexture))
            {
                material.imageFade = 1.0f;
            }

            LightSource? glossLevel = GetEnumParameter<LightSource>(asset[StringResources.ReadString(6752)]);
            // For example, Sky gives 0.40, while a missing parameter gives null and so 0.2.
            material.roughness = LevelToValue(glossLevel) ?? 0.2f;

            // GetValueOrDefault turns a missing mode into the enum's zero value, which skips both
            // bump blocks that follow.
            AntialiasingMode bumpMode = GetEnumParameter<AntialiasingMode>(asset[StringResources.ReadString(6791)]).GetValueOrDefault();
            if (bumpMode == AntialiasingMode.Custom)
            {
                TryApplyTextureSlot(document, asset[StringResources.ReadString(6816)], ref textures.BumpTexture);
            }
            // Any nonzero mode reads the bump amount, but only Custom also loads a bump texture. A
            // missing amount becomes 0.
            if (bumpMode != 0)
            {
                material.bumpAmount = GetFloatParameter(asset[StringResources.ReadString(6849)]).GetValueOrDefault();
            }

            // A missing flag counts as false. When it is set and the texture applies, this texture
            // and amount replace whatever the mode-based block wrote.
            if (GetBoolParameter(asset[StringResources.ReadString(6888)]).GetValueOrDefault())
            {
                if (TryApplyTextureSlot(document, asset[StringResources.ReadString(6919)], ref textures.BumpTexture))
                {
                    material.bumpAmount = GetFloatParameter(asset[StringResources.ReadString(6958)]).GetValueOrDefault();
                }
            }
            // Runs after every other field of the material has been set.
            ApplyColorTint(asset, ref material);
        }

        /// <summary>
        /// Maps the gloss level to a roughness: Sun gives 0.10, Sky 0.40 and Artificial 0.70. A
        /// null or any other value gives null, so the caller can apply its own fallback.
        /// </summary>
        private static float? LevelToValue(LightSource? glossLevel)
        {
            switch (glossLevel)
            {
                case LightSource.Sun:
                    return 0.10f;
                case LightSource.Sky:
                    return 0.40f;
                case LightSource.Artificial:
                    return 0.70f;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Starts from rough defaults of roughness 0.8 and specular 0.4. The specular value is
        /// never changed afterwards.
        /// </summary>
        private void ApplyRoughSurface(Document document, MaterialAsset asset, ref MaterialParameter material, ref TextureParams textures)
        {
            material.roughness = 0.8f;
            material.specular = 0.4f;

            NamedAsset diffuse = asset[StringResources.ReadString(7003)];
            TryGetColor(diffuse, ref material.diffuseColorR, ref material.diffuseColorG, ref material.diffuseColorB);
            if (TryApplyTextureSlot(document, diffuse, ref textures.DiffuseTexture))
            {
                material.imageFade = 1.0f;
            }

            ReflectionMode? reflection = GetEnumParameter<ReflectionMode>(asset[StringResources.ReadString(7032)]);
            // A missing or unmapped reflection mode keeps 0.8. Blurred, for example, gives 0.90.
            material.roughness = LevelToValue(reflection) ?? 0.8f;

            SurfaceFinish? finish = GetEnumParameter<SurfaceFinish>(asset[StringResources.ReadString(7065)]);
            // Only the Noon finish loads a bump texture. Unlike the smooth handler, the bump
            // amount is set here even if the texture slot was not applied.
            if (finish == SurfaceFinish.Noon)
            {
                TryApplyTextureSlot(document, asset[StringResources.ReadString(7096)], ref textures.BumpTexture);
                material.bumpAmount = GetFloatParameter(asset[StringResources.ReadString(7131)]).GetValueOrDefault();
            }

            NormalMapType? normalMap = GetEnumParameter<NormalMapType>(asset[StringResources.ReadString(7172)]);
            if (normalMap == NormalMapType.Custom)
            {
                TextureSlotParams slot = default(TextureSlotParams);
                TryApplyTextureSlot(document, asset[StringResources.ReadString(7211)], ref slot);
            }
            ApplyColorTint(asset, ref material);
        }

        /// <summary>
        /// Roughness rises as reflection is reduced: Off gives 0.95, Blurred 0.90 and Sharp 0.80.
        /// Anything else gives null.
        /// </summary>
        private static float? LevelToValue(ReflectionMode? reflection)
        {
            switch (reflection)
            {
                case ReflectionMode.Off:
                    return 0.95f;
                case ReflectionMode.Blurred:
                    return 0.90f;
                case ReflectionMode.Sharp:
                    return 0.80f;
                default:
                    return null;
            }
        }

        /// <summary>
        /// The node is optional. Without it, only the material's appearance asset is used.
        /// </summary>
        public MaterialBinding ConvertMaterial(Material material, MaterialNode node = null)
        {
            Document document = material.Document;
            MaterialAsset nodeAsset = node != null ? appContext.FromMaterialNode(node) : null;
            // The `as` cast yields null when the element is not an AppearanceAssetElement, and the
            // next line then leaves the appearance asset null.
            AppearanceAssetElement appearanceElement = document.GetElement(material.AppearanceAssetId) as AppearanceAssetElement;
            MaterialAsset appearanceAsset = appearanceElement != null ? appContext.FromAppearanceAsset(appearanceElement) : null;

            // A difference is only reported when both assets exist. A single asset, or none,
            // converts silently.
            if (nodeAsset != null && appearanceAsset != null && AssetsDiffer(nodeAsset, appearanceAsset))
            {
                Log2.Report(logger, string.Format(StringResources.ReadString(7242), material.Id, material.Name));
            }
            // The node asset wins over the appearance asset. If both are null, the overload
            // receives a null asset.
            return ConvertMaterial(node, nodeAsset ?? appearanceAsset, document, material);
        }

        /// <summary>
        /// Treats the assets as different if their Schema or Name differ, and otherwise compares
        /// one string property. A property that is missing or not a StringAssetValue reads as null,
        /// so two assets that both lack it count as equal. For example, with the same schema and
        /// name, one asset holding a value and the other lacking it returns true.
        /// </summary>
        private static bool AssetsDiffer(MaterialAsset first, MaterialAsset second)
        {
            if (first.Schema != second.Schema || first.Name != second.Name)
            {
                return true;
            }

            string firstValue = (first[StringResources.ReadString(7353)] as StringAssetValue)?.Value;
            string secondValue = (second[StringResources.ReadString(7353)] as StringAssetValue)?.Value;
            return firstValue != secondValue;
        }
    }
}
