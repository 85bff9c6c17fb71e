using System.Globalization;

namespace Eltador.Localization;

/// <summary>
/// Languages of the localization service.
/// </summary>
public static class Languages
{
    /// <summary>
    /// The language every text has; other languages fall back to it.
    /// </summary>
    public static CultureInfo DefaultCulture { get; } = CultureInfo.GetCultureInfo("en-US");
}
