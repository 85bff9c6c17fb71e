/*
 * Request that pairs a source reference guid with a target reference guid.
 */
namespace Eltador.Localization.Dto.Texts
{
    public class CloneTextRequest
    {
        public Guid SourceReferenceGuid { get; set; }

        public Guid TargetReferenceGuid { get; set; }
    }
}
