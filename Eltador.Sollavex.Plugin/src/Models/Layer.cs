/*
 * Describes a layer through required, init-only properties that are set once at creation, and
 * derives its export identifier from the object Guid.
 */
using System;
using Eltador.Cad.ExportedWorld;
using Eltador.Sollavex.Plugin.Api.Marshaling;
using Eltador.Sollavex.Plugin.RenderQueue.Models;

namespace Eltador.Sollavex.Plugin.Models;

public class Layer
{
    public required Guid ObjectId { get; init; }

    public required LayerType LayerType { get; init; }

    public required bool IsActiveLayer { get; init; }

    public required LayerVisibility Visibility { get; init; }

    public required double Elevation { get; init; }

    /// <summary>
    /// Built anew on each read from ObjectId, tagged with the Layer hierarchy type.
    /// </summary>
    public ExportId ExportId => new(new HierarchyId(ObjectId, HierarchyType.Layer));
}
