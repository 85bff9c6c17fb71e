using Newtonsoft.Json;

namespace Eltador.WebServices;

/// <summary>
/// Settings an API client applies to its request and response bodies.
/// </summary>
public class ApiClientOptions
{
    public JsonSerializerSettings SerializerSettings { get; } = new();
}
