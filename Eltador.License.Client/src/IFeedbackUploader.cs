using System.Threading.Tasks;
using Eltador.Feedback;

namespace LicenseClient
{
    /// <summary>
    /// Adapter interface to be implemented by the implementation of the REST API of the ongoing feedback feature of the
    /// external Eltador web server.
    /// </summary>
    public interface IFeedbackUploader
    {
        /// <summary>
        /// Asynchronously creates a new ongoing feedback request.
        /// </summary>
        /// <param name="upload">Information about the session to be uploaded.</param>
        /// <returns>Task representing the asynchronous operation, with the result being information about the upload
        /// extracted from the server's responses.</returns>
        /// <exception cref="EitherException{EitherErrorCode, WebExceptionStatus}">Thrown if the alleged upload refuses
        /// to be created, or due to problems with HTTP(S) communication.</exception>
        Task<OngoingFeedbackRequest> CreateFeedbackRequest(DiagnosticFeedbackData upload);

        /// <summary>
        /// Asynchronously uploads a part of an ongoing feedback session.
        /// </summary>
        /// <param name="request">Information about the upload from CreateFeedbackRequest.</param>
        /// <param name="data">The data associated with the provided part of the upload.</param>
        /// <param name="progress">Optional interface to receive progress updates. May be null.</param>
        /// <param name="cancellationToken">Cancellation token with which to cancel asynchronous execution.</param>
        /// <returns>Task representing the asynchronous operation.</returns>
        /// <exception cref="EitherException{EitherErrorCode, WebExceptionStatus}">Thrown if the part cannot be
        /// uploaded, or due to problems with HTTP(S) communication.</exception>
        Task UploadFeedbackData(Eltador.Feedback.OngoingFeedbackRequest request, byte[] data, System.IProgress<CopyProgress> progress, System.Threading.CancellationToken cancellationToken);

        /// <summary>
        /// Asynchronously finishes an ongoing feedback session upload.
        /// </summary>
        /// <param name="request">Information about the upload from CreateFeedbackRequest.</param>
        /// <returns>Task representing the asynchronous operation.</returns>
        /// <exception cref="EitherException{EitherErrorCode, WebExceptionStatus}">Thrown if the upload cannot be
        /// finalized, or due to problems with HTTP(S) communication.</exception>
        Task CompleteFeedbackRequest(Eltador.Feedback.OngoingFeedbackRequest request);
    }
}
