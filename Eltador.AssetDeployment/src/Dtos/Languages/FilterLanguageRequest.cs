/*
 * Language filter: one or many cultures matched by ISO code.
 */
using System.Globalization;

using Eltador.WebServices;
using Eltador.WebServices.Filters;

namespace Eltador.AssetDeployment.Dtos.Languages;

public class FilterLanguageRequest: FilterRequest
{
  public OneOrMany<CultureInfo> IsoCodes { get; set; }
}
