using System;
using System.Collections.Generic;
using System.ComponentModel;
using Eltador.Gui.Grouping;

namespace Eltador.Gui.ViewManagement.Cad
{
	/// <summary>
	/// The host's views grouped by document, filtered with a search query; raises PropertyChanged
	/// for <see cref="AggregateHierarchy"/> after every rebuild.
	/// </summary>
	public interface IViewListViewModelsAggregator : INotifyPropertyChanged, IDisposable
	{
		IReadOnlyCollection<GroupViewGroupItem> AggregateHierarchy { get; }

		void ApplySearchQuery(string query);
	}
}
