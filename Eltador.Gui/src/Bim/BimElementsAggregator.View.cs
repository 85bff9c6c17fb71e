using System;
using Eltador.Bim;
using Eltador.Collections;
using Eltador.WorldTransfer;

namespace Eltador.Gui.Bim
{
	public partial class BimElementsAggregator
	{
		public BimElementsAggregator(ICachedBimDataProvider bimDataProvider, IEltadorView eltadorView, ILogger logger)
		{
			_bimDataProvider = bimDataProvider;
			_eltadorView = eltadorView;
			_logger = logger;

			_bimElementsByCategory = new BatchUpdateObservableCollection<HierarchicalBimItemViewModel>();
			BimElementsByCategory = new Collections.ReadOnlyObservableCollection<HierarchicalBimItemViewModel>(_bimElementsByCategory);

			// Every finished transfer may have changed the elements of the view, so the tree is
			// rebuilt from fresh data each time; removed again in Dispose(true).
			_eltadorView.UpdateComplete += EltadorView_OnUpdateComplete;
		}

		/// <summary>
		/// Drops the cached data of the previous transfer and rebuilds the tree with the search
		/// query still in force.
		/// </summary>
		private async void EltadorView_OnUpdateComplete(object sender, WorldTransferEventArgs e)
		{
			try
			{
				_bimDataProvider.Clear();
				await ApplySearchQueryAsync(_searchQuery);
			}
			catch (OperationCanceledException)
			{
				// A newer rebuild took over.
			}
			catch (Exception ex)
			{
				_logger.LogException(ex, "Failed to rebuild the BIM element list");
			}
		}
	}
}
