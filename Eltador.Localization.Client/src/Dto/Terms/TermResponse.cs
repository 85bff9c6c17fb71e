/*
 * A term as returned: its Guid, its group guid, its name and the Unique flag.
 */
using Eltador.WebServices.Options;

namespace Eltador.Localization.Dto.Terms
{
    public class TermResponse : IGuid
    {
        public Guid Guid { get; set; }

        public Guid GroupGuid { get; set; }

        public string Name { get; set; }

        public bool Unique { get; set; }
    }
}
