using System.Globalization;
using System.Linq;
using Eltador.EltadorSettings.Localization;
using Eltador.Localization.Dto;

namespace Eltador.AssetsModernApi;

/// <summary>
/// The language handling shared by the asset query executors: queries and display strings use
/// the active language.
/// </summary>
public abstract class AssetQueryExecutorBase
{
    private static readonly CultureInfo FallbackLanguage = CultureInfo.GetCultureInfo("en");

    private readonly ILanguagesProvider _languagesProvider;

    protected AssetQueryExecutorBase(ILanguagesProvider languagesProvider)
    {
        _languagesProvider = languagesProvider;
    }

    public CultureInfo QueryLanguage => _languagesProvider.ActiveLanguage;

    /// <summary>
    /// The text in the query language, else in English, else the first translation; an empty
    /// string when there is none.
    /// </summary>
    public string GetDisplayString(Localized<string> localizedString)
    {
        if (localizedString == null)
        {
            return string.Empty;
        }

        return localizedString.GetTranslation(QueryLanguage)
               ?? localizedString.GetTranslation(FallbackLanguage)
               ?? localizedString.Translations.Values.FirstOrDefault()
               ?? string.Empty;
    }
}
