/*
 * A language as returned: its Guid identifier together with its CultureInfo iso code.
 */
using System.Globalization;
using Eltador.WebServices.Options;

namespace Eltador.Localization.Dto.Languages
{
    public class LanguageResponse : IGuid
    {
        public Guid Guid { get; set; }

        public CultureInfo IsoCode { get; set; }
    }
}
