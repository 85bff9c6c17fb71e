/*
 * Filters term groups by one or more names and by a nested term filter, in addition to the common
 * FilterRequest fields.
 */
using Eltador.WebServices;
using Eltador.WebServices.Filters;
using Eltador.WebServices.Options;
using Eltador.Localization.Dto.Terms;

namespace Eltador.Localization.Dto.Groups
{
    public class FilterTermGroupRequest : FilterRequest
    {
        public OneOrMany<string> Names { get; set; }
        public FilterTermRequest Terms { get; set; }
    }
}
