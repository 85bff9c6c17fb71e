using System.Collections.Generic;

namespace Eltador.Gui.Grouping
{
	/// <summary>
	/// A group of a grouped list, usually one document: its header and its entries.
	/// </summary>
	public class GroupViewGroupItem : GroupViewItem
	{
		public GroupViewGroupItem(string header)
		{
			Header = header;
		}

		public string Header { get; }

		public IList<GroupViewSingleItem> Items { get; set; } = new List<GroupViewSingleItem>();
	}
}
