/*
 * Turns materials into indented Json.NET text and back. The sanitizing Deserialize parses into a
 * JObject, runs each listed check, applies the matching fix in place, and only then converts to a
 * material. DeserializeUnsanitized maps the text directly and is used for copies of already
 * current data.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;

namespace Eltador.ExchangeableMaterials
{
  internal static class ExchangeableMaterialSerializer
  {
    /// <summary>
    /// Checked in list order, each pair independently, so one input can get both fixes.
    /// </summary>
    private static List<( Func<JObject, Boolean> isSanitizationRequired, Action<JObject> sanitizer )> SanitizeActions { get; } = new List<( Func<JObject, Boolean> isSanitizationRequired, Action<JObject> sanitizer)>
      {
        ( ParametersNaming_SanitizationRequired, ParametersNaming_Sanitize ),
        ( BumpMapType_SanitizationRequired, BumpMapType_Sanitize )
      };

    public static String Serialize(ExchangeableMaterial exchangeableMaterial)
    {
      return JsonConvert.SerializeObject(exchangeableMaterial, Formatting.Indented);
    }

    public static ExchangeableMaterial Deserialize(String exchangeableMaterialData)
    {
      Boolean sanitizationsRequired = false;

      JObject jObject = JObject.Parse(exchangeableMaterialData);

      foreach ((Func<JObject, Boolean> isSanitationRequired, Action<JObject> sanitizer) in SanitizeActions)
      {
        if (isSanitationRequired(jObject))
        {
          sanitizationsRequired = true;
          sanitizer(jObject);
        }
      }

      // When nothing was changed the original text is parsed again directly instead of converting
      // the JObject.
      if (sanitizationsRequired)
        return jObject.ToObject<ExchangeableMaterial>();

      return DeserializeUnsanitized(exchangeableMaterialData);
    }

    public static ExchangeableMaterial DeserializeUnsanitized(String exchangeableMaterialData)
    {
      return JsonConvert.DeserializeObject<ExchangeableMaterial>(exchangeableMaterialData);
    }

    #region Serialization sanitizers

    #region Parameters naming change

    /// <summary>
    /// True when either older key name is present; the fix renames whichever ones exist.
    /// </summary>
    private static Boolean ParametersNaming_SanitizationRequired(JObject jObject)
    {
      return jObject.ContainsKey("Transmission") || jObject.ContainsKey("SolidGlassNormalEffect");
    }

    private struct SanitizeContext
    {
      public JObject jObject;
    }

    private static void ParametersNaming_Sanitize(JObject jObject)
    {
      SanitizeContext data;
      data.jObject = jObject;

      Rename_Sanitize("Transmission", "Opacity", ref data);
      Rename_Sanitize("SolidGlassNormalEffect", "BumpAmount", ref data);
    }
    #endregion

    #region Bump Map Type default fix

    private static Boolean BumpMapType_SanitizationRequired(JObject jObject)
    {
      if (jObject.TryGetValue("BumpMapType", out JToken token))
      {
        // Only a present key whose value converts to UNDEFINED needs fixing; a missing key leaves
        // the property at its default.
        return token.ToObject<ExchangeableBumpMapKind>() == ExchangeableBumpMapKind.UNDEFINED;
      }

      return false;
    }

    private static void BumpMapType_Sanitize(JObject jObject)
    {
      // Overwrites the UNDEFINED value with the number 2.
      jObject["BumpMapType"] = 2;
    }
    #endregion


    private static void Rename_Sanitize(String originalName, String replacementName, ref SanitizeContext data)
    {
      if (data.jObject.ContainsKey(originalName))
      {
        JToken value = data.jObject[originalName];
        Boolean removed = data.jObject.Remove(originalName);
        // The original token is re-added under the new name at the end of the object.
        data.jObject.Add(replacementName, value);
      }
    }
    #endregion
  }
}
