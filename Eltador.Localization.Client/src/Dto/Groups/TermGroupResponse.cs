/*
 * A term group as returned by the API, with its GUID, its name and the terms it contains.
 */
using Eltador.Localization.Dto.Terms;
using Eltador.WebServices.Options;

namespace Eltador.Localization.Dto.Groups
{
    public class TermGroupResponse : IGuid
    {
        public Guid Guid { get; set; }
        public string Name { get; set; }
        public ICollection<TermResponse> Terms { get; set; }
    }
}
