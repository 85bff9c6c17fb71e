/*
 * Request giving the texts per culture for one term under one reference guid.
 */
using System.Globalization;

namespace Eltador.Localization.Dto.Texts
{
    public class EnsureTranslationRequest
    {
        public Guid ReferenceGuid { get; set; }

        public Guid TermGuid { get; set; }

        public IReadOnlyDictionary<CultureInfo, string> Translations { get; set; }
    }
}
