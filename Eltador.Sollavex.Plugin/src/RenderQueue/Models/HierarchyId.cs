using System;
using Eltador.Sollavex.Plugin.Api.Marshaling;

namespace Eltador.Sollavex.Plugin.RenderQueue.Models
{
    /// <summary>
    /// Identifies a host object of the asset hierarchy (layer, symbol, group, asset ...) in the
    /// exported world; used as the id of an ExportId.
    /// </summary>
    public readonly record struct HierarchyId(Guid Id, HierarchyType HierarchyType);
}
