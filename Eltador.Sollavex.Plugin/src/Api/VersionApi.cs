/*
 * Reads the version from the native side and converts it to the managed type.
 */
using Eltador.Sollavex.Plugin.Api.Marshaling;
using Eltador.Sollavex.Plugin.Models;

namespace Eltador.Sollavex.Plugin.Api
{
    public class VersionApi : IVersionApi
    {
        public SollavexVersion GetVersion() => NativeVersionApi.GetVersion().Unmarshal();
    }
}
