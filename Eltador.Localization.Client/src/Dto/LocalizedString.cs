/*
 * Keeps one string per culture on top of the Localized base class, and is read and written as JSON
 * through LocalizedConverter. ApplyTo copies each culture's text onto a target. Clone builds a new
 * instance from the current pairs. The static Create helpers build an instance from one text or
 * from several culture/text pairs.
 */
using System.Globalization;
using Eltador.Localization.Converters;
using Newtonsoft.Json;

namespace Eltador.Localization.Dto
{
    [JsonConverter(typeof(LocalizedConverter<LocalizedString, string>))]
    public class LocalizedString : Localized<string>
    {
        public LocalizedString()
        {
        }

        public LocalizedString(IEnumerable<KeyValuePair<CultureInfo, string>>? values) : base(values)
        {
        }


        /// <summary>
        /// Sets every culture of this instance on the target. Matching cultures are overwritten,
        /// and cultures found only in the target stay.
        /// </summary>
        public override void ApplyTo(Localized<string> target)
        {
            foreach (KeyValuePair<CultureInfo, string> translation in Translations)
            {
                target.SetTranslation(translation.Key, translation.Value);
            }
        }

        /// <summary>
        /// Strings are immutable, so passing the same pairs to the constructor is enough for an
        /// independent copy of the texts.
        /// </summary>
        public override Localized<string> Clone()
        {
            return new LocalizedString(Translations);
        }

        /// <summary>
        /// The text is stored under Languages.DefaultCulture.
        /// </summary>
        public static LocalizedString Create(string englishText)
        {
            return Create(Eltador.Localization.Languages.DefaultCulture, englishText);
        }

        public static LocalizedString Create(CultureInfo cultureInfo, string text)
        {
            LocalizedString result = new LocalizedString();
            // A null culture falls back to Languages.DefaultCulture instead of being passed on.
            result.AddTranslation(cultureInfo ?? Eltador.Localization.Languages.DefaultCulture, text);
            return result;
        }

        /// <summary>
        /// Each pair is added in order with no null-culture fallback, unlike the single-text
        /// overload.
        /// </summary>
        public static LocalizedString Create(params (CultureInfo, string)[] texts)
        {
            LocalizedString result = new LocalizedString();
            foreach ((CultureInfo cultureInfo, string text) in texts)
            {
                result.AddTranslation(cultureInfo, text);
            }
            return result;
        }
    }
}
