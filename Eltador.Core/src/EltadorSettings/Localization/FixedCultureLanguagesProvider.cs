using System;
using System.Collections.Generic;
using System.Globalization;
using Eltador.Localization;

namespace Eltador.EltadorSettings.Localization;

/// <summary>
/// Fixed culture handler. Do not allow changing the language and ignore changes from outside.
/// </summary>
public class FixedCultureLanguagesProvider : ILanguagesProvider
{
    public IReadOnlyCollection<CultureInfo> SupportedLanguages { get; }
    public CultureInfo ActiveLanguage { get; }
    public CultureInfo AssemblyDefaultLanguage { get; }

    public void SetActiveLanguage(string languageCode)
    {
        // The language stays fixed: a change asked for from outside is ignored.
    }

    public FixedCultureLanguagesProvider(string languageCode) : this(new CultureInfo(languageCode))
    {
    }

    public FixedCultureLanguagesProvider(CultureInfo cultureInfo)
    {
        SupportedLanguages = new List<CultureInfo> { cultureInfo };
        ActiveLanguage = AssemblyDefaultLanguage = cultureInfo;
        // The culture is applied globally at construction, not only when a language is chosen.
        LanguageManager.SetLanguage(cultureInfo);
    }
}
