/*
 * One reference guid together with its texts, keyed by term guid.
 */
namespace Eltador.Localization.Dto
{
    public class LocalizedCollectionItem
    {
        public Guid ReferenceGuid { get; set; }

        public IDictionary<Guid, LocalizedText> Terms { get; set; }
    }
}
