/*
 * Request for one text entry, identified by its own Guid and tied to a term guid, a culture and a
 * reference guid, with its text.
 */
using System.Globalization;
using Eltador.WebServices.Options;

namespace Eltador.Localization.Dto.Texts
{
    public class EnsureTextRequest : IGuid
    {
        public Guid Guid { get; set; }

        public Guid TermGuid { get; set; }
        
        public CultureInfo IsoCode { get; set; }
        
        public Guid ReferenceGuid { get; set; }
        
        public string Text { get; set; }
    }
}
