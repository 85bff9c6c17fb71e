namespace Eltador.Endpoints;

/// <summary>
/// An endpoint whose address follows the environment selected in its <see cref="WebServicesEndpoints"/>.
/// </summary>
internal class DependantWebServiceEndpoint : IWebServiceEndpoint
{
    private readonly WebServicesEndpoints _endpoints;
    private readonly EndpointDependant<string> _addresses;

    public DependantWebServiceEndpoint(WebServicesEndpoints endpoints, EndpointDependant<string> addresses)
    {
        _endpoints = endpoints;
        _addresses = addresses;
    }

    public Uri Uri => _endpoints.GetUri(_addresses);
}
