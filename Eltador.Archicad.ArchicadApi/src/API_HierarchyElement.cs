/*
 * Pairs a GUID with a pointer to null-terminated UTF-16 characters and converts them into a
 * managed HierarchyElement with a copied name string.
 */
using Eltador.Archicad.ArchicadApi.Marshaling;
using System;
using System.Runtime.InteropServices;

namespace Eltador.Archicad.ArchicadApi
{
	public readonly struct API_HierarchyElement : IDemarshalable<HierarchyElement>
	{
		public readonly Guid Guid;

		public readonly unsafe char* Name;

		public unsafe API_HierarchyElement(Guid guid, char* name)
		{
			Guid = guid;
			Name = name;
		}

		public unsafe HierarchyElement Demarshal()
		{
			return new HierarchyElement
			{
				Guid = Guid,
				Name = new string(Name)
			};
		}
	}
}
