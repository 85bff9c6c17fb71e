/*
 * Immutable positional record holding an identifier and a name; equality compares both values.
 */
using Eltador.Sollavex.Plugin.Models;

namespace Eltador.Sollavex.Plugin.RenderQueue.Models;

public record DynamicMaterialAdded(VgsId Id, string Name);
