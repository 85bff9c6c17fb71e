using System.Threading.Tasks;

namespace Eltador.Feedback.Client
{
    /// <summary>
    /// Sends feedback in three steps: the data opens a request, the file (a zip of logs and settings) goes to the
    /// request's upload address, and the finish call hands the request on.
    /// </summary>
    public interface IFeedbackClient
    {
        Task<OngoingFeedbackRequest> UploadMetaDataAsync(FeedbackData feedbackData);

        Task UploadFileAsync(OngoingFeedbackRequest request, byte[] data);

        Task FinishUploadAsync(OngoingFeedbackRequest request);
    }
}
