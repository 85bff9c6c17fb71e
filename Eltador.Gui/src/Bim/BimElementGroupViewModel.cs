/*
 * Named tree node that holds child BIM items; it adds nothing to its base type but its
 * constructor.
 */
using System.Collections.Generic;
using Eltador.Bim;

namespace Eltador.Gui.Bim
{
	public class BimElementGroupViewModel : HierarchicalBimItemViewModel
	{
		public BimElementGroupViewModel(string name, IList<HierarchicalBimItemViewModel> items) : base(name, items)
		{
		}
	}
}
