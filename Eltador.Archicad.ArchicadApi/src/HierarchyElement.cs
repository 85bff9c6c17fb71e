/*
 * Managed hierarchy element whose GUID and name are set only at initialization.
 */
using System;
using System.Diagnostics;

namespace Eltador.Archicad.ArchicadApi
{
	[DebuggerDisplay("{Name} - ({Guid})")]
	public class HierarchyElement
	{
		public Guid Guid { get; init; }

		public string Name { get; init; }
	}
}
