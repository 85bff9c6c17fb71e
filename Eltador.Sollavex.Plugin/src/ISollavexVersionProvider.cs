/*
 * Exposes the model-layer SollavexVersion as a read-only property, distinct from the native struct
 * that has the same name.
 */
using Eltador.Sollavex.Plugin.Models;

namespace Eltador.Sollavex.Plugin;

public interface ISollavexVersionProvider
{
    SollavexVersion Version { get; }
}
