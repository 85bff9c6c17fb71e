using System;
namespace Eltador.FileFormats;

/// <summary>
/// Meta information about an exchangeable asset.
/// </summary>
[Serializable]
public struct AssetMetaInfo
{
    /// <summary>
    /// Title of the exchangeable asset.
    /// </summary>
    public required string Title;

    /// <summary>
    /// Description of the exchangeable asset.
    /// </summary>
    public required string Description;

    /// <summary>
    /// The category of the exchangeable asset.
    /// </summary>
    public required Guid Category;
}
