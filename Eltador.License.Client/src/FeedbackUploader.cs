/*
 * Sends a diagnostic report in three calls. CreateFeedbackRequest posts the data as JSON and gets
 * back an OngoingFeedbackRequest, UploadFeedbackData PUTs the payload bytes to that request's
 * UploadUrl, and CompleteFeedbackRequest confirms the request by its Id. Each later call needs the
 * object that the first call returned.
 */
using Eltador.Feedback;
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;

namespace LicenseClient
{
    public class FeedbackUploader : IFeedbackUploader
    {
        private readonly HttpTransport m_HttpClient;
        private readonly ClientSettings m_JiraSettings;
        /// <summary>
        /// The base address is read from the settings object on every use rather than copied once.
        /// </summary>
        private Uri m_Url { get => m_JiraSettings.Uri; }

        public FeedbackUploader(HttpTransport httpClient, ClientSettings jiraSettings)
        {
            m_HttpClient = httpClient;
            m_JiraSettings = jiraSettings;
        }

        public async Task<OngoingFeedbackRequest> CreateFeedbackRequest(DiagnosticFeedbackData feedbackData)
        {
            var uri = new Uri(m_Url, "/v1/CreateJiraTicket");
            var result = await m_HttpClient.PostJsonAsync<DiagnosticFeedbackData, OngoingFeedbackRequest>(uri, feedbackData).ConfigureAwait(false);
            return result;
        }

        public async Task CompleteFeedbackRequest(OngoingFeedbackRequest ongoingFeedbackRequest)
        {
            var uri = new Uri(m_Url, $"/v1/ConfirmJiraTicket/{ongoingFeedbackRequest.Id}");
            using (var result = await m_HttpClient.PostAsync(uri, new StringContent(string.Empty)).ConfigureAwait(false))
            {
                result.EnsureSuccessStatusCode();
            }
        }

        public async Task UploadFeedbackData(OngoingFeedbackRequest ongoingFeedbackRequest, byte[] data, IProgress<CopyProgress> progress, CancellationToken cancellationToken)
        {
            var content = new ChunkedProgressContent(data, progress);
            content.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
            var uri = new Uri(ongoingFeedbackRequest.UploadUrl);
            // No timeout is set here, so a long upload ends only when it completes, fails or the
            // cancellation token fires.
            using (var result = await m_HttpClient.PutAsync(uri, content, cancellationToken, Timeout.InfiniteTimeSpan).ConfigureAwait(false))
            {
                result.EnsureSuccessStatusCode();
            }
        }
    }
}
