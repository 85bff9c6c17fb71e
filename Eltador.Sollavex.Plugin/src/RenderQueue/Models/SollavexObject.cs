/*
 * Holds one render object's ids, material ids, transform and proxy data together as a record.
 */
using Eltador.Sollavex.Plugin.Api.Marshaling;
using GlmSharp;

namespace Eltador.Sollavex.Plugin.RenderQueue.Models;

public record SollavexObject(VgsId Id, VgsId TessellationId, VgsId[] MaterialIds, dmat4 Transform, ObjectProxyData ProxyData);
