/*
 * Holds one text string with optional creation and modification timestamps.
 */
namespace Eltador.Localization.Dto
{
    public class LocalizedText
    {
        public string Text { get; set; }

        public DateTime? CreatedAt { get; set; }

        public DateTime? ModifiedAt { get; set; }
    }
}
