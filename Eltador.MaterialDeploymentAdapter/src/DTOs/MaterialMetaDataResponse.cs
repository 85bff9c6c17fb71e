using System.Globalization;

namespace Eltador.MaterialDeployment.Adapter.DTOs;

/// <summary>
/// Raw metadata item; both download URLs still need a separate request to fetch content.
/// </summary>
public class MaterialMetaDataResponse
{
    public Guid Guid { get; set; }

    public int Revision { get; set; }

    /// <summary>
    /// The translated name of the provided Language
    /// </summary>
    public string Name { get; set; }

    /// <summary>
    /// Requested languge
    /// </summary>
    public CultureInfo Language { get; set; }
    /// <summary>
    /// Parsed as an absolute Uri before downloading, so a relative or malformed value ends in a
    /// logged failure and a null thumbnail.
    /// </summary>
    public string ThumbnailDownloadUrl { get; set; }
    public string PackageDownloadUrl { get; set; }
}
