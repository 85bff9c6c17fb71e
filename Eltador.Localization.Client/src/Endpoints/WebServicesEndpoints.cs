namespace Eltador.Endpoints;

/// <summary>
/// The environment selection shared by every web-service client. The endpoints it creates read the selection on every
/// request, so <see cref="SetCurrentEndpointType"/> moves all clients at once.
/// </summary>
public class WebServicesEndpoints : IWebServiceEndpoints
{
    /// <summary>
    /// Environment variable naming a server (scheme, host and port, e.g. http://127.0.0.1:5080) that takes the place of
    /// the host of every LOCAL address; the address's path is kept.
    /// </summary>
    public const string LocalServerVariable = "ELTADOR_LOCAL_WEBSERVICES";

    /// <inheritdoc />
    public EndpointType CurrentEndpointType { get; private set; } = EndpointType.Default;

    /// <inheritdoc />
    public void SetCurrentEndpointType(EndpointType endpointType)
    {
        CurrentEndpointType = endpointType;
    }

    /// <inheritdoc />
    public IWebServiceEndpoint CreateEndpoint(EndpointDependant<string> addresses)
    {
        return new DependantWebServiceEndpoint(this, addresses);
    }

    /// <summary>
    /// The address of <paramref name="addresses"/> for the current environment.
    /// </summary>
    public Uri GetUri(EndpointDependant<string> addresses)
    {
        var uri = new Uri(addresses.Get(CurrentEndpointType));
        var localServer = Environment.GetEnvironmentVariable(LocalServerVariable);
        if (CurrentEndpointType != EndpointType.Local || string.IsNullOrEmpty(localServer))
        {
            return uri;
        }

        return new Uri(new Uri(localServer), uri.PathAndQuery);
    }
}
