/*
 * Request whose only content is a FilterTextRequest that selects texts.
 */
namespace Eltador.Localization.Dto.Texts
{
    public class PublishTextRequest
    {
        public FilterTextRequest Filter { get; set; }
    }
}
