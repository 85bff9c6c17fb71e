using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace Eltador.Gui.Bim
{
	/// <summary>
	/// View model representing a Bim Property Group.
	/// </summary>
	[SuppressMessage("ReSharper", "UnusedAutoPropertyAccessor.Global")]
	public class BimGroup : IBimDetail
	{
		/// <summary>
		/// List of items that belong to this group.
		/// </summary>
		public IList<BimProperty> Items { get; }

		/// <summary>
		/// Header of the property group.
		/// </summary>
		public string Header { get; }

		/// <summary>
		/// The items list is stored as given, not copied.
		/// </summary>
		public BimGroup(string header, IList<BimProperty> items)
		{
			Header = header;
			Items = items;
		}
	}
}
