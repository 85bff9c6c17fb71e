/*
 * Category filter: a search term on Name plus a nested language filter.
 */
using Eltador.Localization.Dto.Languages;
using Eltador.WebServices;
using Eltador.WebServices.Filters;

namespace Eltador.AssetDeployment.Dtos.Categories;

public class FilterCategoryRequest: FilterRequest
{
  public SearchTerm Name { get; set; }

  public FilterLanguageRequest Language { get; set; }
}
