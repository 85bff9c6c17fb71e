/*
 * Filter that extends FilterRequest and combines reference guids, a nested term filter, a nested
 * language filter and a SearchTerm held in Texts.
 */
using Eltador.Localization.Dto.Languages;
using Eltador.Localization.Dto.Terms;
using Eltador.WebServices;
using Eltador.WebServices.Filters;

namespace Eltador.Localization.Dto.Texts
{
    public class FilterTextRequest : FilterRequest
    {
        public OneOrMany<Guid> ReferenceGuids { get; set; }

        public FilterTermRequest Terms { get; set; }

        public FilterLanguageRequest Languages { get; set; }

        public SearchTerm Texts { get; set; }
    }
}
