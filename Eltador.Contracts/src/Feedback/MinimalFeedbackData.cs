/*
 * Carries the four strings of a minimal feedback submission. Every property starts null.
 */
namespace Eltador.Feedback {
    public class MinimalFeedbackData {
        public string EltadorVersion { get; set; }
        public string LicenseId { get; set; }
        public string CustomerEmail { get; set; }
        public string Subject { get; set; }
    }
}
