/*
 * Access-group filter: a search term on Name and one or many access codes.
 */
using Eltador.WebServices;
using Eltador.WebServices.Filters;

namespace Eltador.AssetDeployment.Dtos.AccessGroups;

public class FilterAccessGroupRequest: FilterRequest
{
  public SearchTerm Name { get; set; }

  public OneOrMany<string?> AccessCode { get; set; }
}
