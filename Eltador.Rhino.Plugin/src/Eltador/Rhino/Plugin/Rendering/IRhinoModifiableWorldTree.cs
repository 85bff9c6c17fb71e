using System;
using System.Collections.Generic;
using Eltador.WorldExport;

namespace Eltador.Rhino.Plugin.Rendering
{
	/// <summary>
	/// The exported world with Rhino's texture mappings (object id to the ids of its mappings).
	/// </summary>
	public interface IRhinoModifiableWorldTree : IModifiableWorldTree
	{
		void SetTextureMappings(Dictionary<Guid, Guid[]> textureMappings);

		bool TryGetObjectOfTextureMapping(Guid textureMappingId, out Guid objectId);
	}
}
