/*
 * Filter that extends FilterRequest and narrows terms by a nested group filter, by one or many
 * names and by an optional Unique flag.
 */
using Eltador.Localization.Dto.Groups;
using Eltador.WebServices;
using Eltador.WebServices.Filters;

namespace Eltador.Localization.Dto.Terms
{
    public class FilterTermRequest : FilterRequest
    {
        public FilterTermGroupRequest Groups { get; set; }

        public OneOrMany<string> Names { get; set; }

        public Optional<bool> Unique { get; set; }
    }
}
