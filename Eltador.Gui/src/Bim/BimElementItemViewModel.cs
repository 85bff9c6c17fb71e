using Eltador.Bim;

namespace Eltador.Gui.Bim
{
	/// <summary>
	/// A leaf of the BIM browser tree: one element, with its id and no children.
	/// </summary>
	public class BimElementItemViewModel : HierarchicalBimItemViewModel
	{
		public BimElementItemViewModel(string name, BimElementId id) : base(name, id)
		{
		}
	}
}
