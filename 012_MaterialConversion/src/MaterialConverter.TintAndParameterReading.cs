/*
 * Turns an element's asset properties into a renderer material placed by four UV corners.
 * BuildRenderableMaterial checks two property sets and seeds a MaterialParameter and a
 * TextureParams. It then hands the nested property source to ApplyMaterialProperties, which fills
 * texture slots, specular, opacity, refraction, roughness, emission and bump, and finishes with
 * ApplyColorTint. The typed getters forward to ColorReader and yield null when a value can't be
 * read, so each property falls back to a default. The element source is passed by ref and is moved
 * to a further nested source once a material is built.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Autodesk.Revit.DB;

using Eltador.RendererApi;
using GlmSharp;

namespace MaterialConversion
{
    public partial class MaterialConverter
    {
        /// <summary>
        /// Acts only when the boolean property is set (a missing value counts as false) and a
        /// colour is read. It then scales both the diffuse and tint channels, so diffuse (0.8, 0.8,
        /// 0.8) with colour (0.5, 1, 1) becomes (0.4, 0.8, 0.8).
        /// </summary>
        private void ApplyColorTint(ElementSource parameterElement,
                                    ref MaterialParameter mMaterialParameter)
        {
            if (GetBoolParameter(((ElementAccessor)parameterElement)[StringResources.ReadString(8227)]).GetValueOrDefault(false))
            {
                vec3 color = vec3.Zero;
                if (TryGetColor(((ElementAccessor)parameterElement)[StringResources.ReadString(8264)], ref color))
                {
                    MultiplyByColor(color, ref mMaterialParameter.diffuseColorR, ref mMaterialParameter.diffuseColorG, ref mMaterialParameter.diffuseColorB);
                    MultiplyByColor(color, ref mMaterialParameter.tintColorR, ref mMaterialParameter.tintColorG, ref mMaterialParameter.tintColorB);
                }
            }
        }

        /// <summary>
        /// Writes the channel-wise product back through the refs with no clamping, so colour
        /// components above 1 brighten the result.
        /// </summary>
        private void MultiplyByColor(vec3 color, ref float r, ref float g, ref float b)
        {
            r = r * color.r;
            g = g * color.g;
            b = b * color.b;
        }

        /// <summary>
        /// These getters forward to ColorReader unchanged; a null result means the property could
        /// not be read as that type.
        /// </summary>
        private static T? GetEnumParameter<T>(AssetProperty pAssetProperty)
            where T : struct, Enum
        {
            return ColorReader.GetEnumParameter<T>(pAssetProperty);
        }

        private static int? GetIntParameter(AssetProperty pAssetProperty)
        {
            return ColorReader.GetIntParameter(pAssetProperty);
        }

        private static bool? GetBoolParameter(AssetProperty pAssetProperty)
        {
            return ColorReader.GetBoolParameter(pAssetProperty);
        }

        private static float? GetFloatParameter(AssetProperty pAssetProperty)
        {
            return ColorReader.GetFloatParameter(pAssetProperty);
        }

        private static float? GetFloatValue(AssetProperty pAssetProperty)
        {
            return ColorReader.GetFloatValue(pAssetProperty);
        }

        /// <summary>
        /// Returns null when either property set is missing or the nested source isn't an
        /// ElementSource, so callers must check the result.
        /// </summary>
        private PlacedMaterial BuildRenderableMaterial(ref ElementSource p0, Autodesk.Revit.DB.Document doc)
        {
            MaterialPropertySet mPMGrouping = ((ElementAccessor)p0)[StringResources.ReadString(8299)] as MaterialPropertySet;
            if (mPMGrouping == null)
            {
                return null;
            }
            ElementSource mStructuredParameters = ((AssetProperty)mPMGrouping).GetProperty(StringResources.ReadString(8314)) as ElementSource;
            if (mStructuredParameters == null)
            {
                return null;
            }
            // Roughness starts at 1, but ApplyMaterialProperties overwrites it from its own
            // property and falls back to 1 again when that property is absent.
            MaterialParameter mMaterialParameter = MaterialParameter.Default;
            mMaterialParameter.roughness = 1f;
            mMaterialParameter.imageFade = 1f;
            TextureParams mTextureParams = TextureParams.Default;
            ApplyMaterialProperties(doc, mStructuredParameters, ref mMaterialParameter, ref mTextureParams);
            int? mColorStoragee = GetIntParameter(((ElementAccessor)p0)[StringResources.ReadString(8345)]);
            // An absent integer yields InvalidElementId rather than failing.
            ElementId mElementId = mColorStoragee.HasValue ? new ElementId(mColorStoragee.Value) : ElementId.InvalidElementId;
            MaterialResult mMaterialResult = new MaterialResult()
            {
                Material = mMaterialParameter,
                Texture = mTextureParams
            };
            PositionData mPositionData = new PositionData();
            // Each corner UV falls back to (0, 0) when it can't be read.
            mPositionData.TopLeftUv = (ColorReader.GetVec2Parameter(((ElementAccessor)p0)[StringResources.ReadString(8366)]) ?? vec2.Zero);
            mPositionData.TopRightUv = (ColorReader.GetVec2Parameter(((ElementAccessor)p0)[StringResources.ReadString(8387)]) ?? vec2.Zero);
            mPositionData.BottomLeftUv = (ColorReader.GetVec2Parameter(((ElementAccessor)p0)[StringResources.ReadString(8410)]) ?? vec2.Zero);
            mPositionData.BottomRightUv = (ColorReader.GetVec2Parameter(((ElementAccessor)p0)[StringResources.ReadString(8437)]) ?? vec2.Zero);
            PositionData mPositionData2 = mPositionData;
            // This set is checked only after every other value is computed, so if it is missing
            // the built material is discarded.
            MaterialPropertySet mPMGrouping2 = ((ElementAccessor)p0)[StringResources.ReadString(8466)] as MaterialPropertySet;
            if (mPMGrouping2 == null)
            {
                return null;
            }
            // Changes the caller's ref on the success path only: the source becomes this set's
            // first property, or null if that isn't an ElementSource.
            p0 = (((AssetProperty)mPMGrouping2).GetProperty(0) as ElementSource);
            return new PlacedMaterial
            {
                Id = mElementId,
                Material = mMaterialResult,
                Position = mPositionData2
            };
        }

        /// <summary>
        /// Fills the parameters in place from one property source. ApplyColorTint runs last so that
        /// it scales the diffuse colour left by the earlier steps.
        /// </summary>
        private void ApplyMaterialProperties(
            Autodesk.Revit.DB.Document doc,
            ElementSource p0,
            ref MaterialParameter materialParameter,
            ref TextureParams textureParams)
        {
            // A loaded diffuse texture gets an identity transform and full image fade.
            if (TryApplyTextureSlot(doc, ((ElementAccessor)p0)[StringResources.ReadString(8499)], ref textureParams.DiffuseTexture))
            {
                textureParams.DiffuseTexture.Transformation = mat3.Identity;
                materialParameter.imageFade = 1f;
            }
            // Collects up to two specular inputs; only the ones present are averaged.
            List<float> mTuple = new List<float>(2);

            float? mTupleA = GetFloatParameter(((ElementAccessor)p0)[StringResources.ReadString(8528)]);
            if (mTupleA.HasValue)
            {
                mTuple.Add(mTupleA.Value);
            }

            float? mResult4 = GetFloatParameter(((ElementAccessor)p0)[StringResources.ReadString(8583)]);
            if (mResult4.HasValue)
            {
                mTuple.Add(mResult4.Value);
            }

            if (mTuple.Count > 0)
            {
                // Raises the average to the power 0.4, so inputs 0.2 and 0.6 average to 0.4 and
                // give about 0.69. With neither input present, specular keeps its default.
                materialParameter.specular = (float)Math.Pow(mTuple.Average(), 0.4);
            }
            float mResult = GetFloatParameter(((ElementAccessor)p0)[StringResources.ReadString(8640)]).GetValueOrDefault();
            // Opacity is one minus the read value, so a missing value gives fully opaque (1).
            materialParameter.opacity = (1f - mResult);
            // Refraction defaults to 1 when unreadable.
            materialParameter.refraction = (GetFloatParameter(((ElementAccessor)p0)[StringResources.ReadString(8679)]) ?? 1f);
            float mResult2 = GetFloatParameter(((ElementAccessor)p0)[StringResources.ReadString(8726)]).GetValueOrDefault();
            materialParameter.roughness = (1f - mResult2);
            materialParameter.emissiveStrength = GetFloatParameter(((ElementAccessor)p0)[StringResources.ReadString(8761)]).GetValueOrDefault();
            // The emission colour is set only for positive strength. It starts as white, so an
            // unreadable colour leaves it white.
            if (materialParameter.emissiveStrength > 0f)
            {
                materialParameter.emissiveColorR = 1f;
                materialParameter.emissiveColorG = 1f;
                materialParameter.emissiveColorB = 1f;
                TryGetColor(((ElementAccessor)p0)[StringResources.ReadString(8816)], ref materialParameter.emissiveColorR, ref materialParameter.emissiveColorG, ref materialParameter.emissiveColorB);
                float? mResult3 = GetFloatParameter(((ElementAccessor)p0)[StringResources.ReadString(8873)]);
                if (mResult3.HasValue)
                {
                    // The RGB from FromKelvin scales the emission colour channel by channel.
                    vec3 mResult5 = ColorTemperature.FromKelvin(mResult3.Value);
                    materialParameter.emissiveColorR *= mResult5.r;
                    materialParameter.emissiveColorG *= mResult5.g;
                    materialParameter.emissiveColorB *= mResult5.b;
                }
            }
            if (TryApplyTextureSlot(doc, ((ElementAccessor)p0)[StringResources.ReadString(8944)], ref textureParams.BumpTexture))
            {
                // The bump amount is read only when the bump slot was filled, and defaults to 0.
                materialParameter.bumpAmount = (GetFloatParameter(((ElementAccessor)p0)[StringResources.ReadString(8975)]) ?? 0f);
            }
            // Whether the mask slot was filled does not affect any other parameter.
            TryApplyTextureSlot(doc, ((ElementAccessor)p0)[StringResources.ReadString(9012)], ref textureParams.MaskTexture);
            ApplyColorTint(p0, ref materialParameter);
        }
    }
}
