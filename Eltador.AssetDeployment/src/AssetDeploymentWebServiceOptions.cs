/*
 * Shared settings for calls to the asset deployment web service. It holds one serializer setup
 * with converters for Version and client-version values, and one per-environment base address that
 * the extension method turns into an endpoint.
 */
using Eltador.Endpoints;
using Eltador.WebServices;
using Eltador.WebServices.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Eltador.AssetDeployment;

public static class AssetDeploymentWebServiceOptions
{
  /// <summary>
  /// One instance is shared by every client that passes it to UseOptions. The array assignment
  /// replaces the converter list in the nested settings.
  /// </summary>
  public static ApiClientOptions ApiClientOptions { get; } = new()
  {
    SerializerSettings =
    {
      Converters = new JsonConverter[]
      {
        new VersionConverter(),
        new EltadorClientVersionJsonConverter()
      }
    }
  };

  public static EndpointDependant<string> Endpoint { get; } = new()
  {
    Production = "https://api2.assets.example/asset/",
    Sandbox = "https://api2-sbx.assets.example/asset/",
    Local = "https://localhost:44305/"
  };

  public static IWebServiceEndpoint UseLegacyAssetDeploymentEndpoint(this IWebServiceEndpoints endpoints)
  {
    return endpoints.CreateEndpoint(Endpoint);
  }
}
