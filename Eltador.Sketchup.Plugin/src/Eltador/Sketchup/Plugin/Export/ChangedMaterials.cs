/*
 * Collects modified materials and the ids of removed materials in two lists that start empty.
 */
using Eltador.Sketchup.SketchupApi;
using Eltador.Sketchup.SketchupApi.Sketchup;
using System.Collections.Generic;

namespace Eltador.Sketchup.Plugin.Export
{
	public class ChangedMaterials
	{
		public List<IMaterial> ModifiedMaterials { get; } = new List<IMaterial>();
		public List<EntityId> RemovedMaterialIds { get; } = new List<EntityId>();
	}
}
