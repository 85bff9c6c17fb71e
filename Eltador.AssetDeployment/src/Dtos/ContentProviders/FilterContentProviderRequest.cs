/*
 * Content provider filter: a search term on Name only.
 */
using Eltador.WebServices;
using Eltador.WebServices.Filters;

namespace Eltador.AssetDeployment.Dtos.ContentProviders;

public class FilterContentProviderRequest: FilterRequest
{
  public SearchTerm Name { get; set; }
}
