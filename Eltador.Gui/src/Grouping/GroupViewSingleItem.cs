namespace Eltador.Gui.Grouping
{
	/// <summary>
	/// A leaf of a grouped list, such as one view or one preset.
	/// </summary>
	public class GroupViewSingleItem : GroupViewItem
	{
	}
}
