/*
 * Turns an array of BIM info records into display rows of name and text value, with one group name
 * for the whole set.
 */
using System.Collections.Generic;
using System.Linq;

namespace Eltador.Gui.Bim
{
	public class BimElementPropertyInfoUnit
	{
		public string DisplayName { get; }
		public string DisplayValue { get; }

		public BimElementPropertyInfoUnit(string displayName, string displayValue)
		{
			DisplayName = displayName;
			DisplayValue = displayValue;
		}
	}

	public class BimElementPropertyViewModel
	{
		public string GroupName { get; }
		public IReadOnlyCollection<BimElementPropertyInfoUnit> InfoUnits { get; }

		public BimElementPropertyViewModel(Cad.Bim.BimInfo[] bimInfos)
		{
			// Only the first record's group is read. An empty array throws
			// IndexOutOfRangeException.
			GroupName = bimInfos[0].GroupName;

			// Each value becomes text through its own ToString, with no unit added.
			InfoUnits = bimInfos
				.Select(x => new BimElementPropertyInfoUnit(x.Name, x.Value.ToString()))
				.ToList();
		}
	}
}
