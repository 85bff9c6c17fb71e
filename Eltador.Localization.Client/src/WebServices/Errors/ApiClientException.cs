using System.Net;
using System.Net.Http;

namespace Eltador.WebServices.Errors;

/// <summary>
/// A web service answered a request with an error status.
/// </summary>
public class ApiClientException : Exception
{
    public ApiClientException(HttpStatusCode statusCode, HttpMethod method, Uri uri, string content)
        : base($"{method} {uri} failed with {(int)statusCode} {statusCode}: {content}")
    {
        StatusCode = statusCode;
        Content = content;
    }

    public HttpStatusCode StatusCode { get; }

    /// <summary>
    /// The response body the service sent with the error.
    /// </summary>
    public string Content { get; }
}
