using System;
using System.Collections.Generic;
using System.Linq;
using Eltador.Collections;

namespace Eltador.Gui.Bim
{
	/// <summary>
	/// The BIM element tree of the active view (built by BimElementsAggregator), its search query,
	/// and the selected and hovered items. Selecting an item (or pressing the selected one again)
	/// raises ElementActivated, hovering raises ElementHovered, each with the elements under the
	/// item: one for a leaf, all of a group's leaves for a group, none for null.
	/// </summary>
	public class BimGeometryListViewModel : ObservableObject, IDisposable
	{
		private readonly BimElementsAggregator _bimElementsAggregator;
		private readonly ILogger _logger;

		private string _searchQuery;
		private HierarchicalBimItemViewModel _selectedBimElement;
		private HierarchicalBimItemViewModel _hoveredBimElement;

		public event EventHandler<BimElementActivatedEventArgs> ElementActivated;
		public event EventHandler<BimElementActivatedEventArgs> ElementHovered;

		public BimGeometryListViewModel(BimElementsAggregator bimElementsAggregator, ILogger logger)
		{
			_bimElementsAggregator = bimElementsAggregator;
			_logger = logger;

			// The tree is filled at once from the current view; later transfers rebuild it.
			ApplySearchQuery(null);
		}

		public IReadOnlyObservableCollection<HierarchicalBimItemViewModel> Items => _bimElementsAggregator.BimElementsByCategory;

		public bool BimSupported => _bimElementsAggregator.BimSupported;

		public string SearchQuery
		{
			get => _searchQuery;
			set
			{
				if (SetProperty(ref _searchQuery, value))
				{
					ApplySearchQuery(value);
				}
			}
		}

		public HierarchicalBimItemViewModel SelectedBimElement
		{
			get => _selectedBimElement;
			set
			{
				var previous = _selectedBimElement;
				if (!SetProperty(ref _selectedBimElement, value))
				{
					return;
				}

				if (previous != null)
				{
					previous.IsSelected = false;
				}

				if (value != null)
				{
					value.IsSelected = true;
				}

				RaiseElementActivated();
			}
		}

		public HierarchicalBimItemViewModel HoveredBimElement
		{
			get => _hoveredBimElement;
			set
			{
				var previous = _hoveredBimElement;
				if (!SetProperty(ref _hoveredBimElement, value))
				{
					return;
				}

				if (previous != null)
				{
					previous.IsHovered = false;
				}

				if (value != null)
				{
					value.IsHovered = true;
				}

				ElementHovered?.Invoke(this, CreateEventArgs(value));
			}
		}

		public void RaiseElementActivated()
		{
			ElementActivated?.Invoke(this, CreateEventArgs(SelectedBimElement));
		}

		/// <summary>
		/// The leaves (elements with an id) of the whole tree.
		/// </summary>
		public IEnumerable<HierarchicalBimItemViewModel> GetAllTerminalBimItems()
		{
			return GetTerminalItems(Items);
		}

		private static IEnumerable<HierarchicalBimItemViewModel> GetTerminalItems(IEnumerable<HierarchicalBimItemViewModel> items)
		{
			return items.SelectMany(item => item.Id.HasValue ? new[] { item } : GetTerminalItems(item.Items));
		}

		private static BimElementActivatedEventArgs CreateEventArgs(HierarchicalBimItemViewModel item)
		{
			if (item == null)
			{
				return new BimElementActivatedEventArgs();
			}

			return new BimElementActivatedEventArgs(GetTerminalItems(new[] { item }).Select(i => new BimElementItemData(i.Name, i.Id.Value)));
		}

		private async void ApplySearchQuery(string query)
		{
			try
			{
				await _bimElementsAggregator.ApplySearchQueryAsync(query);
			}
			catch (OperationCanceledException)
			{
				// A newer query or transfer rebuilds the tree.
			}
			catch (Exception ex)
			{
				_logger.LogException(ex, "Failed to build the BIM element list");
			}
		}

		public void Dispose()
		{
			_bimElementsAggregator.Dispose();
		}
	}
}
