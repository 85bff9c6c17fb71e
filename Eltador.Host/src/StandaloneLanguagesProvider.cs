using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Eltador.EltadorSettings.Localization;
using Eltador.FileSystem;
using Eltador.IO;

namespace Eltador.Host
{
    /// <summary>
    /// The shipped languages of <see cref="LanguagesProvider"/>, chosen by the operating system's UI
    /// culture: a regional culture (e.g. "de-AT") selects its language ("de") when only that ships.
    /// An empty, unknown or unshipped code keeps the active language.
    /// </summary>
    public class StandaloneLanguagesProvider : ILanguagesProvider
    {
        private readonly LanguagesProvider _languagesProvider;

        public StandaloneLanguagesProvider(IFileSystemProvider fileSystemProvider, IApplicationDirectories applicationDirectories)
        {
            _languagesProvider = new LanguagesProvider(fileSystemProvider, applicationDirectories);
        }

        public IReadOnlyCollection<CultureInfo> SupportedLanguages => _languagesProvider.SupportedLanguages;

        public CultureInfo ActiveLanguage => _languagesProvider.ActiveLanguage;

        public CultureInfo AssemblyDefaultLanguage => _languagesProvider.AssemblyDefaultLanguage;

        public void SetActiveLanguage(string languageCode)
        {
            if (string.IsNullOrEmpty(languageCode))
            {
                return;
            }

            CultureInfo culture;
            try
            {
                culture = CultureInfo.GetCultureInfo(languageCode);
            }
            catch (CultureNotFoundException)
            {
                return;
            }

            for (; !Equals(culture, CultureInfo.InvariantCulture); culture = culture.Parent)
            {
                if (SupportedLanguages.Contains(culture))
                {
                    _languagesProvider.SetActiveLanguage(culture.Name);
                    return;
                }
            }
        }
    }
}
