/*
 * Builds the list shown in a BIM element detail view from raw BIM info records. Ungrouped
 * properties come first, sorted by name. One group per group name follows, sorted by group name,
 * with each group's properties sorted by name. Leaving the view is not handled here: it is only
 * signalled to the owner through an event.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Eltador.Bim;
using Eltador.Core.Gui;

namespace Eltador.Gui.Bim
{
	public class BimElementDetailViewModel : ObservableObject
	{
		private IList<IBimDetail> _itemSource;
		public string Name { get; }

		public IList<IBimDetail> ItemSource
		{
			get => _itemSource;
			private set => SetProperty(ref _itemSource, value);
		}

		public event EventHandler ExitElementDetailRequested;

		public BimElementDetailViewModel(Cad.Bim.BimInfo[] bimInfos, string name)
		{
			Name = name;
			ItemSource = InitializeBimDetailList(bimInfos);
		}

		public void ExitElementDetail()
		{
			ExitElementDetailRequested?.Invoke(this, EventArgs.Empty);
		}

		private IList<IBimDetail> InitializeBimDetailList(Cad.Bim.BimInfo[] bimInfos)
		{
			// Example: records A (group "Size"), B (no group) and C (group "Area") give B, then
			// group Area [C], then group Size [A]. A null or empty GroupName counts as ungrouped.
			List<IBimDetail> result = new List<IBimDetail>();

			//Add simple items first
			IEnumerable<BimProperty> bimSimples = bimInfos.Where(x => string.IsNullOrEmpty(x.GroupName))
															   .OrderBy(x => x.Name)
															   .Select(x => new BimProperty(x.Name, x.Value, x.Unit));

			result.AddRange(bimSimples);

			//Directly group them as the data is already sorted.
			IEnumerable<BimGroup> bimGroups = bimInfos.Where(x => !string.IsNullOrEmpty(x.GroupName))
													   .OrderBy(x => x.GroupName)
													   .ThenBy(x => x.Name)
													   .GroupBy(x => x.GroupName,
																x => new BimProperty(x.Name, x.Value, x.Unit),
																(key, g) => new BimGroup(key, g.ToList()));
			// GroupBy keeps the order in which keys first appear, so the groups stay sorted by
			// name and each group's members stay sorted.
			result.AddRange(bimGroups);

			return result;
		}
	}
}
