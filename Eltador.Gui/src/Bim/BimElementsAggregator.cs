/*
 * Builds a two-level tree of the active view's BIM elements for display. Elements are grouped by
 * category. Within a category, elements that share a name are folded into a counted subgroup,
 * while unique names stay as single items. A search query goes to the data provider first, and
 * then the tree is rebuilt. Each rebuild cancels the one before it, so only the latest rebuild
 * writes the shared observable collection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Eltador.Bim;
using Eltador.Collections;
using Eltador.WorldTransfer;

namespace Eltador.Gui.Bim
{
	public partial class BimElementsAggregator : IDisposable
	{
		private readonly ICachedBimDataProvider _bimDataProvider;
		private readonly IEltadorView           _eltadorView;
		private readonly ILogger                _logger;

		private string _searchQuery;
		private CancellationTokenSource _cancelOnNewInitialization;

		/// <summary>
		/// Bim elements grouped by category
		/// </summary>
		private readonly BatchUpdateObservableCollection<HierarchicalBimItemViewModel> _bimElementsByCategory;
		public IReadOnlyObservableCollection<HierarchicalBimItemViewModel> BimElementsByCategory { get; }
		
		public bool BimSupported => _bimDataProvider.HostAppSupportsBim;

		private async Task InitializeBimElementsAsync()
		{
			// Cancelling the earlier source makes an older rebuild that is still running stop at
			// its next token check, instead of overwriting newer results.
			_cancelOnNewInitialization?.Cancel();
			// The local cts keeps this call's own source even after a later call replaces the
			// field.
			var cts = _cancelOnNewInitialization = new CancellationTokenSource();

			try
			{
				var groups = new List<HierarchicalBimItemViewModel>();

				var bimElements = await _bimDataProvider.GetBimElementsOfActiveViewAsync();
				
				// A token passed to Task.Run only prevents the start if it is already cancelled.
				// The checks inside the body catch cancellation after that.
				await Task.Run(() =>
				{
					//Create category groups
					var bimGroupsByCategory = bimElements.OrderBy(e => e.CategoryName)
														  .ThenBy(e => e.Name)
														  .GroupBy(e => e.CategoryName);

					//Create name groups
					foreach (var bimGroup in bimGroupsByCategory)
					{
						// The check runs once per category, so a newer call's cancellation is
						// noticed partway through a build.
						cts.Token.ThrowIfCancellationRequested();
						var listGroup = new List<HierarchicalBimItemViewModel>();

						foreach (var elements in bimGroup.GroupBy(e => e.Name))
						{
							//Create single bim elements
							if (elements.Count() == 1)
							{
								var element = elements.First();
								
								var categoryGroupItem = CreateSingleItemFromBimElement(element);
								listGroup.Add(categoryGroupItem);
							}
							//Create name groups
							else
							{
								// Example: three elements named "Wall" give a subgroup headed
								// "Wall (3)".
								var subGroupName = $"{elements.Key} ({elements.Count()})";
								var subGroups    = elements.Select(CreateSingleItemFromBimElement).ToList();

								var groupBySameNamesCategory = new BimElementGroupViewModel(subGroupName, subGroups);
								listGroup.Add(groupBySameNamesCategory);
							}
						}

						//Create category group
						var categoryGroup = new BimElementGroupViewModel(bimGroup.Key, listGroup)
											{
												IsExpanded = true
											};
						groups.Add(categoryGroup);
					}
				}, cts.Token);
				
				// This check runs again after the worker ends, because a newer call may have
				// cancelled during the grouping. The collection is then left untouched for that
				// call.
				cts.Token.ThrowIfCancellationRequested();
				using (_bimElementsByCategory.BatchUpdate())
				{
					_bimElementsByCategory.Clear();

					foreach (var group in groups)
					{
						_bimElementsByCategory.Add(group);
					}
				}
			}
			finally
			{
				// The field is reset only if it still holds this call's source, so a newer call's
				// source is not dropped.
				Interlocked.CompareExchange(ref _cancelOnNewInitialization, null, cts);
				cts.Dispose();
			}
		}

		public async Task ApplySearchQueryAsync(string query = null)
		{
			_searchQuery = query;
			await _bimDataProvider.ApplySearchQueryAsync(query);
			// A superseded rebuild ends with OperationCanceledException, which reaches the caller
			// of this method.
			await InitializeBimElementsAsync();
		}

		private static HierarchicalBimItemViewModel CreateSingleItemFromBimElement(BimElement element)
		{
			return new BimElementItemViewModel(element.Name, element.Id);
		}

		~BimElementsAggregator()
		{
			Dispose(false);
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
			// Only explicit disposal unsubscribes from the view's update event. The finalizer path
			// skips this, because other managed objects may already be finalized.
			if (disposing)
			{
				_eltadorView.UpdateComplete -= EltadorView_OnUpdateComplete;
			}
		}
	}
}
