/*
 * A single call that returns the model-layer SollavexVersion, not the native struct that has the
 * same name.
 */
using Eltador.Sollavex.Plugin.Models;

namespace Eltador.Sollavex.Plugin.Api;

public interface IVersionApi
{
    SollavexVersion GetVersion();
}
