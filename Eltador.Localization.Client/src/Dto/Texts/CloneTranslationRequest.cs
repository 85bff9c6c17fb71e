/*
 * Request naming source and target reference guids and source and target term guids, plus a map
 * from culture to text.
 */
using System.Globalization;

namespace Eltador.Localization.Dto.Texts
{
    public class CloneTranslationRequest
    {
        public Guid SourceReferenceGuid { get; set; }

        public Guid TargetReferenceGuid { get; set; }

        public Guid SourceTermGuid { get; set; }

        public Guid TargetTermGuid { get; set; }

        public IReadOnlyDictionary<CultureInfo, string> Translations { get; set; }
    }
}
