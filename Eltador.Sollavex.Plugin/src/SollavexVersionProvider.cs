/*
 * Exposes the version reported by the injected version API.
 */
using Eltador.Sollavex.Plugin.Models;
using Eltador.Sollavex.Plugin.Api;

namespace Eltador.Sollavex.Plugin;

public class SollavexVersionProvider(IVersionApi versionApi) : ISollavexVersionProvider
{
    /// <summary>
    /// The API is queried once, at construction, and later reads reuse the stored value.
    /// </summary>
    public SollavexVersion Version { get; } = versionApi.GetVersion();
}
