/*
 * Immutable positional record bundling an identifier, a name and a NativeMaterial; equality
 * compares all three.
 */
using Eltador.Sollavex.Plugin.Models;

namespace Eltador.Sollavex.Plugin.RenderQueue.Models;

public record MaterialAdded(VgsId Id, string Name, NativeMaterial NativeMaterial);
