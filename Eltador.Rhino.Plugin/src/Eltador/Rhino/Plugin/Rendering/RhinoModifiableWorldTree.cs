using System;
using System.Collections.Generic;
using System.Linq;
using Eltador.WorldExport;

namespace Eltador.Rhino.Plugin.Rendering
{
	/// <summary>
	/// The world tree plus a reverse index from texture mapping to the object using it.
	/// </summary>
	public class RhinoModifiableWorldTree : ModifiableWorldTree, IRhinoModifiableWorldTree
	{
		private Dictionary<Guid, Guid> _objectOfTextureMapping = new();

		public void SetTextureMappings(Dictionary<Guid, Guid[]> textureMappings)
		{
			// A mapping shared by several objects points at the last of them.
			_objectOfTextureMapping = textureMappings
				.SelectMany(x => x.Value.Select(mappingId => (MappingId: mappingId, ObjectId: x.Key)))
				.GroupBy(x => x.MappingId)
				.ToDictionary(g => g.Key, g => g.Last().ObjectId);
		}

		public bool TryGetObjectOfTextureMapping(Guid textureMappingId, out Guid objectId)
			=> _objectOfTextureMapping.TryGetValue(textureMappingId, out objectId);
	}
}
