/*
 * Pairs a numeric feedback id with a URL string for uploading.
 */
namespace Eltador.Feedback {
    public class OngoingFeedbackRequest {
        public long Id { get; set; }
        public string UploadUrl { get; set; }
    }
}
