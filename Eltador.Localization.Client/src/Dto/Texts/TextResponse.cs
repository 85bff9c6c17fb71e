/*
 * A text as returned: its own Guid, its term and reference guids, the culture and the text, plus a
 * creation time that always has a value and a modification time that may be null.
 */
using System.Globalization;
using Eltador.WebServices.Options;

namespace Eltador.Localization.Dto.Texts
{
    public class TextResponse : IGuid
    {
        public Guid Guid { get; set; }

        public Guid TermGuid { get; set; }
        
        public CultureInfo IsoCode { get; set; }
        
        public Guid ReferenceGuid { get; set; }
        
        public string Text { get; set; }
        
        public DateTime CreatedAt { get; set; }
        
        public DateTime? ModifiedAt { get; set; }
    }
}
