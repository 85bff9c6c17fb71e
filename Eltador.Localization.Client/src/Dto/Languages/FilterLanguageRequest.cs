/*
 * Filter that extends FilterRequest and narrows languages by one or many CultureInfo iso codes.
 */
using System.Globalization;
using Eltador.WebServices;
using Eltador.WebServices.Filters;

namespace Eltador.Localization.Dto.Languages
{
    public class FilterLanguageRequest : FilterRequest
    {
        public OneOrMany<CultureInfo> IsoCodes { get; set; }
    }
}
