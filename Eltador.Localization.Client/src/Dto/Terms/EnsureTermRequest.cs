/*
 * Request describing one term: its Guid, the group guid it belongs to, its name and a Unique flag.
 */
using Eltador.WebServices.Options;

namespace Eltador.Localization.Dto.Terms
{
    public class EnsureTermRequest : IGuid
    {
        public Guid Guid { get; set; }

        public Guid GroupGuid { get; set; }

        public string Name { get; set; }

        public bool Unique { get; set; }
    }
}
