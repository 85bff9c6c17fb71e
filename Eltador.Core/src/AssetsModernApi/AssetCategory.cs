using Eltador.Localization;
using Eltador.Localization.Dto;

namespace Eltador.AssetsModernApi;

/// <summary>
/// Modern version of <see cref="AssetCategory"/> to be used in the Assets
/// modern repository and all classes depending on it
/// </summary>
public struct AssetCategory : IQueryGroupItem
{
    /// <summary>
    /// Gets or sets the Guid associated with this asset category.
    /// </summary>
    public Guid Guid { get; init; }

    /// <summary>
    /// Gets or sets the name of this asset category.
    /// </summary>
    public LocalizedString Name { get; init; }

    /// <summary>
    /// Gets or sets the icon path of this asset category.
    /// </summary>
    public string? IconPath { get; init; }
}
