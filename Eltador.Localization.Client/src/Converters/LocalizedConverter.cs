/*
 * Reads and writes Localized<T> values with Newtonsoft.Json as a plain dictionary from culture to
 * translation. Writing emits null when there are no translations. Reading turns either null or an
 * empty object into an empty value, so an empty value survives a round trip.
 */
using Eltador.Localization.Dto;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Eltador.Localization.Converters
{
    public class LocalizedConverter<TLocalized, T> : JsonConverter<TLocalized>
        where TLocalized : Localized<T>, new()
    {
        public override void WriteJson(JsonWriter writer, TLocalized value, JsonSerializer serializer)
            => serializer.Serialize(writer, value.Translations.Count > 0 ? value.Translations : null);
        /// <summary>
        /// The JSON is first read whole into a Dictionary keyed by CultureInfo, and that dictionary
        /// then fills the target instance.
        /// </summary>
        public override TLocalized ReadJson(JsonReader reader, Type objectType, TLocalized existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            Dictionary<CultureInfo, T> translations = serializer.Deserialize<Dictionary<CultureInfo, T>>(reader);
            TLocalized localized;
            // When the serializer supplies an existing instance, it is cleared and refilled rather
            // than replaced, so no earlier translations remain in it.
            if (hasExistingValue)
            {
                existingValue.Clear();
                localized = existingValue;
            }
            else
            {
                localized = new TLocalized();
            }
            if (translations is null || translations.Count is 0)
            {
                return localized;
            }
            // For example, {"en-US":"Hi","de-DE":"Hallo"} leads to two SetTranslation calls, one
            // for each culture entry.
            foreach (var translation in translations)
            {
                localized.SetTranslation(translation.Key, translation.Value);
            }
            return localized;
        }
    }
}
