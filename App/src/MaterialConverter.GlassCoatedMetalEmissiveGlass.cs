/*
 * Translates the properties of a Revit rendering asset into the renderer's MaterialParameter and
 * TextureParams, with one method per material kind. Each method first writes fixed defaults such
 * as opacity, refraction or metallic. Then, for each property, it tries to bind a texture through
 * TryApplyTextureSlot and, when that fails, reads a color or number from the same property
 * instead. The material and texture structs are passed by ref and only partly written, so fields a
 * method does not touch keep whatever the caller set. Every method ends by reading bump and mask
 * from the shared keys 14951 and 14980.
 */
using Autodesk.Revit.DB;
using GlmSharp;
using Eltador.RendererApi;
using Document = Autodesk.Revit.DB.Document;

namespace App { 
public partial class MaterialConverter {
    /// <summary>
    /// Sets opacity 0.5 and refraction 1.5 before any asset value is read; no asset property in
    /// this method overrides these two.
    /// </summary>
    private void ApplyGlassMaterial(Document document, IAsset asset, ref MaterialParameter material, ref TextureParams textures) {
        material.opacity = 0.5f;
        material.refraction = 1.5f;
        // When the diffuse property binds a texture, imageFade is set to 1. Otherwise its color
        // goes straight into the three diffuse fields and imageFade is left unchanged.
        if (TryApplyTextureSlot(document, ((AssetProperties)asset)[EmbeddedStrings.GetString(14752)], ref textures.DiffuseTexture))
            material.imageFade = 1f;
        else
            TryReadColor(((AssetProperties)asset)[EmbeddedStrings.GetString(14752)], ref material.diffuseColorR, ref material.diffuseColorG, ref material.diffuseColorB);
        TextureSlotParams tintSlot = new TextureSlotParams();
        if (!TryApplyTextureSlot(document, ((AssetProperties)asset)[EmbeddedStrings.GetString(14781)], ref tintSlot))
            TryReadColor(((AssetProperties)asset)[EmbeddedStrings.GetString(14781)], ref material.tintColorR, ref material.tintColorG, ref material.tintColorB);
        // Two roughness sources are checked in order: a texture on key 14834 also marks the
        // material as solid glass, while a texture on key 14895 does not. Either bound texture
        // sets the scalar roughness to 1.
        if (TryApplyTextureSlot(document, ((AssetProperties)asset)[EmbeddedStrings.GetString(14834)], ref textures.RoughnessTexture)) {
            material.roughness = 1f;
            material.isSolidGlass = true;
        }
        else if (TryApplyTextureSlot(document, ((AssetProperties)asset)[EmbeddedStrings.GetString(14895)], ref textures.RoughnessTexture))
            material.roughness = 1f;
        else {
            float solidGlassRoughness;
            float? readValue = ReadFloat(((AssetProperties)asset)[EmbeddedStrings.GetString(14834)]);
            solidGlassRoughness = readValue.HasValue ? readValue.GetValueOrDefault() : 0;
            // Only a value above 1e-05 counts as solid glass, and a missing value becomes 0 and
            // falls through. Example: 0.2 gives roughness 0.2 with isSolidGlass true, while 0 or
            // an absent value reads key 14895 instead, defaulting to 1.
            if (solidGlassRoughness > 1e-05) {
                material.roughness = solidGlassRoughness;
                material.isSolidGlass = true;
            }
            else
                material.roughness = (ReadFloat(((AssetProperties)asset)[EmbeddedStrings.GetString(14895)]) ?? 1f);
        }
        TextureSlotParams specularSlot = new TextureSlotParams();
        // Specular is written only when the property is a plain color, as that color's luminance
        // from ColorTemperature.GetLuminance. A texture or an unreadable color leaves
        // material.specular as it was.
        if (!TryApplyTextureSlot(document, ((AssetProperties)asset)[EmbeddedStrings.GetString(14930)], ref specularSlot)) {
            vec3 specularColor = vec3.Zero;
            if (TryReadColor(((AssetProperties)asset)[EmbeddedStrings.GetString(14930)], ref specularColor))
                material.specular = ColorTemperature.GetLuminance(specularColor);
        }
        bool hasBump = TryApplyNodeTexture(document, ((AssetProperties)asset)[EmbeddedStrings.GetString(14951)], ref textures.BumpTexture, ref material.bumpAmount, ref material.bumpMapKind);
        bool hasMask = TryApplyTextureSlot(document, ((AssetProperties)asset)[EmbeddedStrings.GetString(14980)], ref textures.MaskTexture);
    }

    /// <summary>
    /// Starts from metallic 0.75. hasDiffuseTexture records which diffuse path was taken, because
    /// the metalness step below treats the two cases differently.
    /// </summary>
    private void ApplyCoatedMetalMaterial(Document document, IAsset asset, ref MaterialParameter material, ref TextureParams textures) {
        material.metallic = 0.75f;
        bool hasDiffuseTexture;
        if (TryApplyTextureSlot(document, ((AssetProperties)asset)[EmbeddedStrings.GetString(15009)], ref textures.DiffuseTexture)){
            material.imageFade = 1f;
            hasDiffuseTexture = true;
        }
        else {
            TryReadColor(((AssetProperties)asset)[EmbeddedStrings.GetString(15009)], ref material.diffuseColorR, ref material.diffuseColorG, ref material.diffuseColorB);
            hasDiffuseTexture = false;
        }

        TextureSlotParams specularSlot = new TextureSlotParams();
        bool hasSpecular = false;
        // hasSpecular becomes true only when a specular color was read, so the reflectance step
        // below knows whether to average or replace.
        if (!TryApplyTextureSlot(document, ((AssetProperties)asset)[EmbeddedStrings.GetString(15040)], ref specularSlot)) {
            vec3 specularColor = vec3.Zero;
            if (TryReadColor(((AssetProperties)asset)[EmbeddedStrings.GetString(15040)], ref specularColor)) {
                material.specular = ColorTemperature.GetLuminance(specularColor);
                hasSpecular = true;
            }
        }
        float? readValue;
        if (TryApplyTextureSlot(document, ((AssetProperties)asset)[EmbeddedStrings.GetString(15075)], ref textures.RoughnessTexture)) {
            material.roughness = 1f;
        }
        else {
            readValue = ReadFloat(((AssetProperties)asset)[EmbeddedStrings.GetString(15075)]);
            // A missing roughness value falls back to 1.
            material.roughness = readValue ?? 1f;
        }

        TextureSlotParams metalnessSlot = new TextureSlotParams();
        // Metalness is not stored directly; it darkens the diffuse term by 1 - metalness, and only
        // when the metalness property is not a texture. This step must come after the diffuse step
        // because it scales what was written there. Example: metalness 0.3 and diffuse red 0.8
        // give red 0.56; with a diffuse texture, imageFade becomes 0.7 and the color is zeroed. A
        // missing metalness gives factor 1.
        if (!TryApplyTextureSlot(document, ((AssetProperties)asset)[EmbeddedStrings.GetString(15110)], ref metalnessSlot)) {
            readValue = ReadFloat(((AssetProperties)asset)[EmbeddedStrings.GetString(15110)]);
            float metalness = readValue ?? 0f, diffuseFactor = 1f - metalness;
            if (hasDiffuseTexture){
                material.imageFade = diffuseFactor;
                material.diffuseColorR = 0f;
                material.diffuseColorG = 0f;
                material.diffuseColorB = 0f;
            }
            else{
                material.diffuseColorR *= diffuseFactor;
                material.diffuseColorG *= diffuseFactor;
                material.diffuseColorB *= diffuseFactor;
            }
        }

        // The coat bump writes into the same BumpTexture and bump fields that the general bump
        // call at the end of this method also targets.
        bool hasCoatBump = TryApplyNodeTexture(document, ((AssetProperties)asset)[EmbeddedStrings.GetString(15143)], ref textures.BumpTexture, ref material.bumpAmount, ref material.bumpMapKind);
        if (!TryApplyTextureSlot(document, ((AssetProperties)asset)[EmbeddedStrings.GetString(15172)], ref specularSlot)){
            // Reflectance is averaged with the luminance-based specular when one was read, and
            // used alone otherwise. Example: specular 0.4 and reflectance 0.6 give 0.5.
            float? reflectance = ReadFloat(((AssetProperties)asset)[EmbeddedStrings.GetString(15172)]);
            if (reflectance.HasValue)
                material.specular = hasSpecular ? (material.specular + reflectance.Value) / 2f : reflectance.Value;
        }

        // Here key 14895 scales the roughness found above instead of replacing it: 0.5 times 0.6
        // gives 0.3, and an absent value leaves it unchanged. A texture on this key binds into the
        // same RoughnessTexture slot used by key 15075.
        if (!TryApplyTextureSlot(document, ((AssetProperties)asset)[EmbeddedStrings.GetString(14895)], ref textures.RoughnessTexture))
            material.roughness *= (ReadFloat(((AssetProperties)asset)[EmbeddedStrings.GetString(14895)]) ?? 1f);
        bool hasBump = TryApplyNodeTexture(document, ((AssetProperties)asset)[EmbeddedStrings.GetString(14951)], ref textures.BumpTexture, ref material.bumpAmount, ref material.bumpMapKind);
        bool hasMask = TryApplyTextureSlot(document, ((AssetProperties)asset)[EmbeddedStrings.GetString(14980)], ref textures.MaskTexture);
    }

    /// <summary>
    /// Sets metallic to 1 and refraction to 1.4. Only diffuse, roughness (key 14895, default 1),
    /// bump and mask are read from the asset.
    /// </summary>
    private void ApplyMetalMaterial2(Document document, IAsset asset, ref MaterialParameter material, ref TextureParams textures) {
        material.metallic = 1f;
        material.refraction = 1.4f;
        if (TryApplyTextureSlot(document, ((AssetProperties)asset)[EmbeddedStrings.GetString(15193)], ref textures.DiffuseTexture))
            material.imageFade = 1f;
        else
            TryReadColor(((AssetProperties)asset)[EmbeddedStrings.GetString(15193)], ref material.diffuseColorR, ref material.diffuseColorG, ref material.diffuseColorB);
        if (TryApplyTextureSlot(document, ((AssetProperties)asset)[EmbeddedStrings.GetString(14895)], ref textures.RoughnessTexture))
            material.roughness = 1f;
        else
            material.roughness = (ReadFloat(((AssetProperties)asset)[EmbeddedStrings.GetString(14895)]) ?? 1f);

        bool hasBump = TryApplyNodeTexture(document, ((AssetProperties)asset)[EmbeddedStrings.GetString(14951)], ref textures.BumpTexture, ref material.bumpAmount, ref material.bumpMapKind);
        bool hasMask = TryApplyTextureSlot(document, ((AssetProperties)asset)[EmbeddedStrings.GetString(14980)], ref textures.MaskTexture);
    }

    /// <summary>
    /// Sets refraction to 1.4; unlike the metal methods, this one sets no metallic default.
    /// </summary>
    private void ApplyEmissiveGlassMaterial(Document document, IAsset asset, ref MaterialParameter material, ref TextureParams textures) {
        material.refraction = 1.4f;
        if (TryApplyTextureSlot(document, ((AssetProperties)asset)[EmbeddedStrings.GetString(15210)], ref textures.DiffuseTexture))
            material.imageFade = 1f;
        else
            TryReadColor(((AssetProperties)asset)[EmbeddedStrings.GetString(15210)], ref material.diffuseColorR, ref material.diffuseColorG, ref material.diffuseColorB);
        TextureSlotParams specularSlot = new TextureSlotParams();
        // Specular is the read value divided by 0.08, so 0.04 becomes 0.5. A missing value makes
        // the quotient null, and the ?? fallback of 0.5 then applies.
        if (!TryApplyTextureSlot(document, ((AssetProperties)asset)[EmbeddedStrings.GetString(15237)], ref specularSlot))
            material.specular = ((ReadFloat(((AssetProperties)asset)[EmbeddedStrings.GetString(15237)])) / 0.08f) ?? 0.5f;
        if (TryApplyTextureSlot(document, ((AssetProperties)asset)[EmbeddedStrings.GetString(14895)], ref textures.RoughnessTexture))
            material.roughness = 1f;
        else
            material.roughness = (ReadFloat(((AssetProperties)asset)[EmbeddedStrings.GetString(14895)]) ?? 1f);
        bool? emissiveEnabled = ReadBool(((AssetProperties)asset)[EmbeddedStrings.GetString(15256)]);
        // A missing flag counts as false.
        if (emissiveEnabled.HasValue ? emissiveEnabled.GetValueOrDefault() : false) {
            ReadFloatAlternate(((AssetProperties)asset)[EmbeddedStrings.GetString(15295)]);
            vec3 emissiveColor = vec3.Zero;
            TryReadColor(((AssetProperties)asset)[EmbeddedStrings.GetString(15316)], ref emissiveColor);
        }

        emissiveEnabled = ReadBool(((AssetProperties)asset)[EmbeddedStrings.GetString(15355)]);
        // This second flag controls the emissive fields, and strength defaults to 5000 when
        // absent. A texture on the emissive color key goes into the DiffuseTexture slot also used
        // by the diffuse property above. In that case the emissive color is set to white (1, 1,
        // 1).
        if (emissiveEnabled.HasValue ? emissiveEnabled.GetValueOrDefault() : false) {
            material.emissiveStrength = (ReadFloat(((AssetProperties)asset)[EmbeddedStrings.GetString(15386)])) ?? 5000f;
            if (TryApplyTextureSlot(document, ((AssetProperties)asset)[EmbeddedStrings.GetString(15419)], ref textures.DiffuseTexture)){
                material.emissiveColorR = 1f;
                material.emissiveColorG = 1f;
                material.emissiveColorB = 1f;
            }
            else
                TryReadColor(((AssetProperties)asset)[EmbeddedStrings.GetString(15419)], ref material.emissiveColorR, ref material.emissiveColorG, ref material.emissiveColorB);
        }

        bool hasBump = TryApplyNodeTexture(document, ((AssetProperties)asset)[EmbeddedStrings.GetString(14951)], ref textures.BumpTexture, ref material.bumpAmount, ref material.bumpMapKind);
        bool hasMask = TryApplyTextureSlot(document, ((AssetProperties)asset)[EmbeddedStrings.GetString(14980)], ref textures.MaskTexture);
    }
}
}
