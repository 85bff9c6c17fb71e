using System.Resources;

// The language of the core's own texts; LanguagesProvider and Setting.Language read it from this assembly.
[assembly: NeutralResourcesLanguage("en")]
