using Eltador.Endpoints;

namespace Eltador.Feedback
{
    public static class FeedbackWebServiceOptions
    {
        /// <summary>
        /// Base address per environment of the feedback service.
        /// </summary>
        public static EndpointDependant<string> Endpoint { get; } = new()
        {
            Production = "https://api2.feedback.example/feedback/",
            Sandbox = "https://api2-sbx.feedback.example/feedback/",
            Local = "https://localhost:44330/feedback/"
        };

        public static IWebServiceEndpoint UseFeedbackEndpoint(this IWebServiceEndpoints endpoints)
            => endpoints.CreateEndpoint(Endpoint);
    }
}
