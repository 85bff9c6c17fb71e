/*
 * Collects added entities, modified entities and the ids of removed entities in three lists that
 * start empty.
 */
using Eltador.Sketchup.SketchupApi;
using System.Collections.Generic;

namespace Eltador.Sketchup.Plugin.Export
{
	public class ChangedGeometry
	{
		public List<HostedEntity> AddedEntities { get; } = new();
		public List<HostedEntity> ModifiedEntities { get; } = new();
		public List<HostedEntityId> RemovedEntityIds { get; } = new();
	}
}
