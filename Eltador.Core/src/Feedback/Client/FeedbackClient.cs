using System;
using System.Threading;
using System.Threading.Tasks;
using Eltador.Network;
using Eltador.WebServices;

namespace Eltador.Feedback.Client
{
    /// <summary>
    /// The feedback service; it needs no sign-in, so feedback can be sent before or without one.
    /// </summary>
    public class FeedbackClient : ErrorHandlingApiClient, IFeedbackClient
    {
        public FeedbackClient(IHttpProvider httpProvider, IWebServiceEndpoint endpoint)
            : base(httpProvider, endpoint, "v1/")
        {
        }

        public Task<OngoingFeedbackRequest> UploadMetaDataAsync(FeedbackData feedbackData)
        {
            return PostAsync<OngoingFeedbackRequest>(feedbackData, "CreateJiraTicket");
        }

        public async Task UploadFileAsync(OngoingFeedbackRequest request, byte[] data)
        {
            // The upload address carries its own access; only a cancellation would end a long upload.
            using var response = await PutAsync(new ByteCountProgressContent(data, null), new Uri(request.UploadUrl), CancellationToken.None).ConfigureAwait(false);
            response.EnsureSuccessStatusCode();
        }

        public Task FinishUploadAsync(OngoingFeedbackRequest request)
        {
            return PostAsync<object>(null, $"ConfirmJiraTicket/{request.Id}");
        }
    }
}
