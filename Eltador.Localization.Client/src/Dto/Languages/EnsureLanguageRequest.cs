/*
 * Request that names a single language by its CultureInfo iso code.
 */
using System.Globalization;

namespace Eltador.Localization.Dto.Languages
{
    public class EnsureLanguageRequest
    {
        public CultureInfo IsoCode { get; set; }
    }
}
