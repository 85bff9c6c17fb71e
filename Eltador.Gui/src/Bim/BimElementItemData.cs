/*
 * Immutable value that pairs a BIM element's display name with its identifier.
 */
using System.Diagnostics.CodeAnalysis;
using Eltador.Bim;

namespace Eltador.Gui.Bim
{
	public struct BimElementItemData
	{
		public BimElementItemData(string name, BimElementId id)
		{
			Name = name;
			Id   = id;
		}

		public string Name { get; }
		public BimElementId Id { get; }
	}
}
