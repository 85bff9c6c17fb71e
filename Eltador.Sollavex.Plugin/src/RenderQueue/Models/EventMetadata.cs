/*
 * Immutable progress counters for an event, with both counts defaulting to zero.
 */
namespace Eltador.Sollavex.Plugin.RenderQueue.Models;

public record EventMetadata(ulong TotalOperations = 0, ulong CompletedOperations = 0);
