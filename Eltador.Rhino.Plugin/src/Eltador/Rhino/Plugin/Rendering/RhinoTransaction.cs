using System;
using System.Collections.Generic;
using Rhino;
using Rhino.DocObjects;
using Rhino.Render;

namespace Eltador.Rhino.Plugin.Rendering
{
	/// <summary>
	/// The document changes collected between two applications to the exported world.
	/// </summary>
	public class RhinoTransaction : IDisposable
	{
		public RhinoTransaction(RhinoDoc document)
		{
			Document = document;
		}

		public RhinoDoc Document { get; }

		public RhinoTransactionPart<RhinoObject> Objects { get; } = new();

		public RhinoTransactionPart<LightObject> Lights { get; } = new();

		public RhinoTransactionPart<InstanceDefinition> Definitions { get; } = new();

		public RhinoTransactionPart<Layer> Layers { get; } = new();

		public RhinoTransactionPart<RenderMaterial> RenderMaterials { get; } = new();

		/// <summary>Document material id to the render material it now uses.</summary>
		public Dictionary<Guid, RenderMaterial> MaterialAssignments { get; } = new();

		public void Dispose()
		{
		}
	}
}
