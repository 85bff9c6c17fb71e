/*
 * Holds shared settings for the material service. These are JSON serializer settings with
 * converters for System.Version and a client-version type, and per-environment base addresses that
 * UseMaterialDeploymentEndpoint hands to the endpoint factory.
 */
using Eltador.Endpoints;
using Eltador.WebServices;
using Eltador.WebServices.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Eltador.MaterialDeployment.Adapter;

public static class MaterialDeploymentWebServiceOptions
{
    /// <summary>
    /// A single static instance, applied by both API clients through UseOptions.
    /// </summary>
    public static ApiClientOptions ApiClientOptions { get; } = new()
    {
        SerializerSettings =
        {
#pragma warning disable SYSLIB0020 // Is obsolete
            Converters = new JsonConverter[]
            {
                new VersionConverter(),
                new EltadorClientVersionJsonConverter()
            }
#pragma warning restore SYSLIB0020 // Is obsolete
        }
    };

    public static EndpointDependant<string> Endpoint { get; } = new()
    {
        Production = "https://api.vendor.example/material/",
        Sandbox = "https://api-sandbox.vendor.example/material/",
        Local = "https://localhost:44325/"
    };

    public static IWebServiceEndpoint UseMaterialDeploymentEndpoint(this IWebServiceEndpoints endpoints)
        => endpoints.CreateEndpoint(Endpoint);
}
