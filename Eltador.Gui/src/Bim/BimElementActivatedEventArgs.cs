/*
 * Carries the BIM elements of an activation as an array snapshot of the given sequence; the
 * parameterless constructor gives an empty list.
 */
using System.Collections.Generic;
using System.Linq;
using Eltador.Bim;

namespace Eltador.Gui.Bim
{
	public class BimElementActivatedEventArgs : System.EventArgs
	{
		public IReadOnlyList<BimElementItemData> BimElements { get; }

		public BimElementActivatedEventArgs()
		{
			BimElements = new BimElementItemData[] { };
		}

		public BimElementActivatedEventArgs(IEnumerable<BimElementItemData> bimElements)
		{
			BimElements = bimElements.ToArray();
		}
	}
}
