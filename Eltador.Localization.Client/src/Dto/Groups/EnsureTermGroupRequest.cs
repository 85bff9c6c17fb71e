/*
 * Request for one term group: its Guid, its Name and the EnsureTermRequest entries for the terms
 * it holds.
 */
using Eltador.Localization.Dto.Terms;
using Eltador.WebServices.Options;

namespace Eltador.Localization.Dto.Groups
{
    public class EnsureTermGroupRequest : IGuid
    {
        public Guid Guid { get; set; }
        
        public string Name { get; set; }

        public ICollection<EnsureTermRequest> Terms { get; set; }
    }
}
