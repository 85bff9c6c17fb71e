namespace Eltador.Endpoints;

/// <summary>
/// Holds the selected environment and builds the endpoints of the web-service clients from it.
/// </summary>
public interface IWebServiceEndpoints
{
    /// <summary>
    /// The environment every endpoint created here currently points at.
    /// </summary>
    EndpointType CurrentEndpointType { get; }

    /// <summary>
    /// Switches every endpoint created here to the given environment.
    /// </summary>
    void SetCurrentEndpointType(EndpointType endpointType);

    /// <summary>
    /// Creates an endpoint whose address is the one of <paramref name="addresses"/> for the current environment, read
    /// again on every use.
    /// </summary>
    IWebServiceEndpoint CreateEndpoint(EndpointDependant<string> addresses);
}
