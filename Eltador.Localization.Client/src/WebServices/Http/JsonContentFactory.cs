using System.Net.Http;
using System.Text;
using Newtonsoft.Json;

namespace Eltador.WebServices.Http;

/// <summary>
/// Builds JSON request bodies and reads JSON response bodies.
/// </summary>
public static class JsonContentFactory
{
    /// <summary>
    /// The body as UTF-8 JSON, or null for a null body.
    /// </summary>
    public static HttpContent Create(object body, JsonSerializerSettings settings = null)
    {
        if (body == null)
        {
            return null;
        }

        return new StringContent(JsonConvert.SerializeObject(body, settings), Encoding.UTF8, "application/json");
    }

    /// <summary>
    /// Reads the body as <typeparamref name="T"/>: byte arrays are read raw, an empty body gives the default value.
    /// </summary>
    public static async Task<T> ReadAsync<T>(HttpContent content, JsonSerializerSettings settings = null, CancellationToken cancellationToken = default)
    {
        if (content == null)
        {
            return default;
        }

        if (typeof(T) == typeof(byte[]))
        {
            return (T)(object)await content.ReadAsByteArrayAsync(cancellationToken).ConfigureAwait(false);
        }

        var text = await content.ReadAsStringAsync(cancellationToken).ConfigureAwait(false);
        return string.IsNullOrWhiteSpace(text) ? default : JsonConvert.DeserializeObject<T>(text, settings);
    }
}
