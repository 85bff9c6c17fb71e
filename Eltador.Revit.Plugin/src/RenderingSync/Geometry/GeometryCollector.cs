/*
 * Gathers exported faces and model instances during export, then copies them into a model
 * definition. HasGeometry is true once at least one of either kind has been added.
 */
using System.Collections.Generic;
using Eltador.Cad.ExportedWorld;

namespace Eltador.Revit.Plugin.RenderingSync.Geometry
{
	internal class GeometryCollector
	{
		public bool HasGeometry => _instances.Count > 0 || _faces.Count > 0;

		public void Add(ExportedModelInstance instance)
		{
			_instances.Add(instance);
		}

		public void Add(ExportedFace face)
		{
			_faces.Add(face);
		}

		public ExportedModelDefinition ToModelDefinition()
		{
			return FillModelDefinition(new ExportedModelDefinition());
		}

		public ExportedModelDefinition FillModelDefinition(ExportedModelDefinition definition)
		{
			// The `with` expression copies the given definition and keeps its other fields. It
			// replaces only Content and SubInstances, using array snapshots, so later Add calls do
			// not change a definition already returned.
			return definition with
            {
                Content = new ExportedGeometry
                {
                    Faces = this._faces.ToArray(),
                },
                SubInstances = this._instances.ToArray(),
            };
		}

		private readonly List<ExportedFace> _faces = new();
		private readonly List<ExportedModelInstance> _instances = new();
	}
}
