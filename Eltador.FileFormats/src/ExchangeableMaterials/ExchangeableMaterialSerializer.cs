using System;
using System.Collections.Generic;
using System.Linq;
using GlmSharp;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
namespace Eltador.FileFormats.ExchangeableMaterials
{
    /// <summary>
    /// Helper class to serialize and deserialize Eltador Materials.
    /// </summary>
    internal static class ExchangeableMaterialSerializer
    {
        #region PreDeserialization Sanitization Actions

        /// <summary>
        /// Each predicate runs against the object as the earlier actions left it, so the list order
        /// is the order in which repairs stack. A predicate that returns false skips only its own
        /// action.
        /// </summary>
        private static List<(Func<JObject, bool> Predicate, Action<JObject> Action)> PreDeserialization_SanitizationActions { get; } =
        [
            (ParametersNaming_SanitizationRequired, ParametersNaming_Sanitize),
            (BumpMapType_SanitizationRequired, BumpMapType_Sanitize),
            (Version_SanitizationRequired, Version_Sanitize),
        ];

        #endregion

        #region PostDeserialization Sanitization Actions

        /// <summary>
        /// These run on the typed material after conversion and read the version that the
        /// pre-deserialization step may have set to 0, so they must not run before that step.
        /// </summary>
        private static List<(Func<ExchangeableMaterial, bool> Predicate, Action<ExchangeableMaterial> Action)> PostDeserialization_SanitizationActions { get; } =
        [
            (ExplicitTextureTransformation_SanitizationRequired, ExplicitTextureTransformation_Sanitize),
        ];

        #endregion


        /// <summary>
        /// Serialize the specified Eltador Material in a string.
        /// </summary>
        /// <returns>The Eltador Material serialized as a string.</returns>
        public static string Serialize(ExchangeableMaterial exchangeableMaterial)
        {
            return JsonConvert.SerializeObject(exchangeableMaterial, Formatting.Indented);
        }

        /// <summary>
        /// Deserialize an Eltador Material from its string representation.
        /// </summary>
        /// <returns>The deserialized Eltador Material.</returns>
        /// <exception cref="JsonSerializationException"></exception>
        /// <exception cref="JsonReaderException"></exception>
        /// <exception cref="FormatException"></exception>
        public static ExchangeableMaterial Deserialize(string exchangeableMaterialData)
        {
            // Stays false only when no predicate matched. In that case the raw string is converted
            // directly and the repaired JObject is not used.
            bool needsSanitization = false;
            JObject jObject = JObject.Parse(exchangeableMaterialData);

            // execute the pre-deserialization sanitization actions
            foreach ((Func<JObject, bool> predicate, Action<JObject> action) in PreDeserialization_SanitizationActions)
            {
                if (!predicate(jObject))
                {
                    continue;
                }
                needsSanitization = true;
                action(jObject);
            }

            // try and convert back to our target .NET object type using our pre-sanitized object
            ExchangeableMaterial tempMaterial = needsSanitization
                ? jObject.ToObject<ExchangeableMaterial>()!
                : DeserializeUnsanitized(exchangeableMaterialData);
            // Guards against a null result from ToObject, which the null-forgiving operator on the
            // line above does not check.
            if (tempMaterial is not ExchangeableMaterial deserializedMaterial)
            {
                // raise an exception if it's not compatible
                throw new JsonSerializationException();
            }

            // execute the post-deserialization sanitization actions
            foreach ((Func<ExchangeableMaterial, bool> predicate, Action<ExchangeableMaterial> action) in PostDeserialization_SanitizationActions)
            {
                if (!predicate(deserializedMaterial))
                {
                    continue;
                }
                action(deserializedMaterial);
            }

            // Assign the current version at the end of deserialization, when we know for certain everything state anomaly
            // that was part of the material has been sanitized
            deserializedMaterial.Version = 1;
            return deserializedMaterial;
        }

        /// <summary>
        /// Quickly deserializes a string that has already been sanitized through <see cref="Deserialize(System.String)"/>.
        /// </summary>
        /// <remarks>
        /// The method <see cref="Deserialize(System.String)"/> should be favored when there is any doubt about the format
        /// of the serialized string.
        /// </remarks>
        /// <param name="exchangeableMaterialData">Data already passed through <see cref="Deserialize(System.String)"/> at least once.</param>
        /// <returns></returns>
        /// <exception cref="JsonSerializationException"></exception>
        public static ExchangeableMaterial DeserializeUnsanitized(string exchangeableMaterialData)
        {
            return JsonConvert.DeserializeObject<ExchangeableMaterial>(exchangeableMaterialData) ??
                   throw new JsonSerializationException();
        }

        #region PreDeserialization Sanitization Implementation

        #region ParametersNaming Sanitization

        private static bool ParametersNaming_SanitizationRequired(JObject jObject)
        {
            // Matches the misspelled keys exactly. A file that has both the misspelled and the
            // correct key makes Add in the rename step throw.
            return jObject.ContainsKey("GrassParamters") || jObject.ContainsKey("WaterParamters");
        }

        private static void ParametersNaming_Sanitize(JObject jObject)
        {
            void ExchangeTokenName(string originalName, string replacementName)
            {
                if (!jObject.ContainsKey(originalName))
                {
                    return;
                }
                JToken jToken = jObject[originalName]!;
                // Removed before Add because JObject rejects a duplicate key. The renamed property
                // moves to the end of the object.
                jObject.Remove(originalName);
                jObject.Add(replacementName, jToken);
            }
            ExchangeTokenName("GrassParamters", nameof(ExchangeableMaterial.GrassParameters));
            ExchangeTokenName("WaterParamters", nameof(ExchangeableMaterial.WaterParameters));
        }
        #endregion

        #region BumpMapType Sanitization

        private static bool BumpMapType_SanitizationRequired(JObject jObject)
        {
            // Requires a non-empty BumpTexture object with a non-empty File, and a BumpMapType
            // that is present and UNDEFINED. A missing BumpMapType key does not trigger the
            // repair. The cast to JObject throws if BumpTexture holds values but is an array.
            return jObject.TryGetValue(nameof(ExchangeableMaterial.BumpTexture), out JToken? bumpTexture) &&
                   bumpTexture.HasValues &&
                   ((JObject)bumpTexture).TryGetValue(nameof(ExchangeableMaterialTexture.File), out JToken? bumpTextureFile) &&
                   !string.IsNullOrEmpty((string)bumpTextureFile!) &&
                   jObject.TryGetValue(nameof(ExchangeableMaterial.BumpMapType), out JToken? bumpMapType) &&
                   bumpMapType.ToObject<ExchangeableBumpMapKind>() is ExchangeableBumpMapKind.UNDEFINED;
        }

        private static void BumpMapType_Sanitize(JObject jObject)
        {
            // assume data/parametrization expectations when the bump type is not explicitly defined
            jObject[nameof(ExchangeableMaterial.BumpMapType)] = (int)ExchangeableBumpMapKind.NORMAL_MAP;
        }
        #endregion

        #region Version Sanitization

        private static bool Version_SanitizationRequired(JObject jObject)
        {
            // Checks only whether the key exists. An explicit null or 0 is left for the
            // post-deserialization check on the version.
            return !jObject.TryGetValue(nameof(ExchangeableMaterial.Version), out _);
        }

        private static void Version_Sanitize(JObject jObject)
        {
            // materials prior to the introduction of versionning remain at version 0, and should be upgraded by the
            // post-deserialization logic
            jObject[nameof(ExchangeableMaterial.Version)] = 0;
        }
        #endregion

        #endregion

        #region PostDeserialization Sanitization Implementation

        #region ExplicitTextureTransformation Sanitization

        private static bool ExplicitTextureTransformation_SanitizationRequired(ExchangeableMaterial material)
        {
            // Runs for files without a version, because Version_Sanitize wrote 0 for them, and for
            // files that store 0 explicitly.
            return material.Version < 1;
        }

        private static void ExplicitTextureTransformation_Sanitize(ExchangeableMaterial material)
        {
            // From version to version, here's how transformation matrices will have been used:
            // 0: Identity imposed, effectively invariant/implicit
            // 1: Identity by default, variable assignation

            float[] identity = mat3.Identity.ToArray();
            void SetTextureIdentityTransformationToNull(ExchangeableMaterialTexture? texture)
            {
                if (texture is null)
                {
                    return;
                }

                // we're not copying this array, making assumption the material is discarded after deserialization
                if (texture.Transformation?.SequenceEqual(identity) is true)
                {
                    // automatically sanitizes the material to always use null when that's what makes the most sense for
                    // said material
                    // If we get a material at version 1 or above, the null status now truly means identity
                    texture.Transformation = null;
                }
            }
            SetTextureIdentityTransformationToNull(material.DiffuseTexture);
            SetTextureIdentityTransformationToNull(material.MaskTexture);
            SetTextureIdentityTransformationToNull(material.RoughnessTexture);
            SetTextureIdentityTransformationToNull(material.BumpTexture);
        }
        #endregion

        #endregion
    }
}
