/*
 * Gathers the faces and sub-instances of one model while it is being built, then writes them into
 * an ExportedModelDefinition. HasGeometry lets callers skip empty collectors.
 */
using System.Collections.Generic;
using Eltador.Cad.ExportedWorld;

namespace Eltador.Revit.Plugin.RenderingSync.Geometry
{
    internal class GeometryCollector
    {
        private readonly List<ExportedFace> _faces = new List<ExportedFace>();
        private readonly List<ExportedModelInstance> _instances = new List<ExportedModelInstance>();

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

        /// <summary>
        /// The "with" expression returns a copy of the record with Content and SubInstances
        /// replaced, leaving the passed definition as it was. ToArray snapshots the lists, so later
        /// Add calls do not change a definition already returned.
        /// </summary>
        public ExportedModelDefinition FillModelDefinition(ExportedModelDefinition definition)
        {
            return definition with
            {
                Content = new ExportedGeometry { Faces = _faces.ToArray() },
                SubInstances = _instances.ToArray()
            };
        }
    }
}
