/*
 * Works out which UI cultures are available and which one is active. The constructor takes the
 * neutral culture from the executing assembly's NeutralResourcesLanguage attribute. It then
 * searches the localization directory and all its subfolders for satellite resource assemblies
 * named after the assembly that holds the Commands resources. The name of each file's parent
 * folder is read as a culture. SetActiveLanguage only switches to one of those cultures and passes
 * the change on to LanguageManager.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Resources;
using Eltador.FileSystem;
using Eltador.IO;
using Eltador.Localization;

namespace Eltador.EltadorSettings.Localization;

public class LanguagesProvider : ILanguagesProvider
{
    public IReadOnlyCollection<CultureInfo> SupportedLanguages { get; }
    public CultureInfo AssemblyDefaultLanguage { get; }

    public CultureInfo ActiveLanguage { get; private set; }

    public LanguagesProvider(IFileSystemProvider fileSystemProvider, IApplicationDirectories applicationDirectories)
    {
        var neutralLanguageAttribute = 
            (NeutralResourcesLanguageAttribute) Assembly.GetExecutingAssembly()
                .GetCustomAttributes(typeof(NeutralResourcesLanguageAttribute), true)
                .FirstOrDefault();
        // The attribute must be present: without it, neutralLanguageAttribute is null and reading
        // CultureName throws.
        AssemblyDefaultLanguage = CultureInfo.GetCultureInfo(neutralLanguageAttribute.CultureName);
        ActiveLanguage = AssemblyDefaultLanguage;
        var name = typeof(Eltador.Localization.Commands).Assembly.GetName().Name;

        var foundLanguages = fileSystemProvider
            .GetFiles(applicationDirectories.LocalizationBaseDir, name + ".resources.dll", SearchOption.AllDirectories)
            .Select(p => CultureInfo.GetCultureInfo(Path.GetFileName(Path.GetDirectoryName(p))))
            .ToList();
        
        // The neutral culture has no satellite assembly of its own, so it is added by hand.
        // Distinct drops the duplicate if a folder for it exists as well.
        foundLanguages.Add(AssemblyDefaultLanguage);

        SupportedLanguages = foundLanguages.Distinct().ToArray();
    }

    public void SetActiveLanguage(string languageCode)
    {
        var language = CultureInfo.GetCultureInfo(languageCode);
        // A valid culture that is not supported leaves ActiveLanguage unchanged and raises no
        // error.
        if (SupportedLanguages.Contains(language))
        {
            ActiveLanguage = language;
            LanguageManager.SetLanguage(ActiveLanguage);
        }
    }
}
