namespace Eltador.MaterialDeployment.Adapter.DTOs;

/// <summary>
/// TotalHits can exceed MaterialItems, which holds only the returned page.
/// </summary>
public class MaterialQueryMetaData
{
    /// <summary>
    /// Total amount of found elements
    /// </summary>
    public int TotalHits { get; set; }

    /// <summary>
    /// The set of returned Materials depending on provided paging-settings
    /// </summary>
    public ICollection<MaterialRevisionResponse> MaterialItems { get; set; }

    /// <summary>
    /// Categories owning materials in this context
    /// </summary>
    public ICollection<CategoryHits> CategoryHits { get; set; }
}
