using System;

namespace Eltador.Network;

/// <summary>
/// The outside services that the program calls at fixed addresses (map data, map tiles, geocoding, IP location,
/// elevation, BIM Track). The environment variable <see cref="LocalServerVariable"/> names a server on this machine
/// (scheme, host and port, e.g. http://127.0.0.1:5080) that takes their place: each outside address is served there
/// under a path named after its host, so https://host/path becomes http://127.0.0.1:5080/host/path.
/// </summary>
public static class OutsideServices
{
    public const string LocalServerVariable = "ELTADOR_LOCAL_OUTSIDE_SERVICES";

    /// <summary>
    /// The address to call for the outside <paramref name="address"/>: itself while the variable is not set.
    /// </summary>
    public static string GetAddress(string address)
    {
        var localServer = Environment.GetEnvironmentVariable(LocalServerVariable);
        if (string.IsNullOrEmpty(localServer))
        {
            return address;
        }

        var uri = new Uri(address);
        return new Uri(new Uri(localServer), "/" + uri.Host + uri.PathAndQuery).AbsoluteUri;
    }
}
