using System;
using Eltador.Cad.ExportedWorld;
using Eltador.Sollavex.Plugin.Api.Marshaling;
using GlmSharp;

namespace Eltador.Sollavex.Plugin.RenderQueue.Models
{
    /// <summary>
    /// One host object in the chain from a layer down to an asset.
    /// </summary>
    public record HierarchyObject
    {
        public Guid ObjectId { get; init; }
        public Guid DefinitionId { get; init; }
        public HierarchyType HierarchyType { get; init; }
        public dmat4 Transform { get; init; }
        public bool IsVisible { get; init; }
        public bool IsReadonly { get; init; }

        public ExportId InstanceExportId => new(new HierarchyId(ObjectId, HierarchyType));

        public ExportId DefinitionExportId => new(new HierarchyId(DefinitionId, HierarchyType));
    }
}
