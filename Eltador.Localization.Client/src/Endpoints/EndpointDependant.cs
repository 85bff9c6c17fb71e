namespace Eltador.Endpoints;

/// <summary>
/// One value per environment, e.g. a service's base address.
/// </summary>
public class EndpointDependant<T>
{
    public T Production { get; set; }

    public T Sandbox { get; set; }

    public T Local { get; set; }

    /// <summary>
    /// Returns the value for the given environment; Default gives the production value.
    /// </summary>
    public T Get(EndpointType endpointType) => endpointType switch
    {
        EndpointType.Sandbox => Sandbox,
        EndpointType.Local => Local,
        _ => Production
    };
}
