/*
 * Adds paging to the metadata filter: page index and page size.
 */
namespace Eltador.AssetDeployment.Dtos.Assets;

public class QueryMetadataRequest: FilterMetadataRequest
{
  public int PageIndex { get; set; }

  public int PageSize { get; set; }
}
