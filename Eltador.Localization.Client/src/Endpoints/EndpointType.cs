namespace Eltador.Endpoints;

/// <summary>
/// The environment whose web services the clients call. The project setting WebservicesEndpoint stores the same choice
/// as PRODUCTION, SANDBOX or LOCAL.
/// </summary>
public enum EndpointType
{
    Production,
    Sandbox,
    Local,

    /// <summary>
    /// Used when nothing else was chosen.
    /// </summary>
    Default = Production
}
