using System.Resources;

// LanguageManager.GetSupportedLanguages reads the neutral language from this attribute.
[assembly: NeutralResourcesLanguage("en")]
