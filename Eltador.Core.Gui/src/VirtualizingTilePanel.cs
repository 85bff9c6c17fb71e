/*
 * Lays items out as fixed-size tiles in rows and scrolls vertically a whole row at a time,
 * creating containers only for rows near the viewport. MeasureOverride refreshes the shared
 * _extent, _viewport and _offset through UpdateScrollInfo. It derives the visible index range plus
 * cache rows, generates or reuses containers for that range, and discards the rest.
 * ArrangeOverride then places each realized child by its item index relative to the first scrolled
 * row. Offset changes go through SetVerticalOffsetInternal, which snaps to a row boundary and
 * invalidates measure so the new rows get realized. Horizontal scrolling members do nothing.
 */
using System;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace Eltador.Core.Gui
{
	public class VirtualizingTilePanel : VirtualizingPanel, IScrollInfo
	{
		/// <summary>
		/// Every tile is measured and arranged at exactly this size (default 200x200). A zero or
		/// negative dimension makes MeasureOverride skip all work.
		/// </summary>
		public static readonly DependencyProperty ChildSizeProperty = DependencyProperty.RegisterAttached("ChildSize",
			typeof(Size), typeof(VirtualizingTilePanel), new FrameworkPropertyMetadata(new Size(200, 200),
				FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsArrange));
		public Size ChildSize
		{
			get => (Size)GetValue(ChildSizeProperty);
			set => SetValue(ChildSizeProperty, value);
		}

		#region "Columns"
		/// <summary>
		/// A value of 0 means as many columns as fit in the width. Inherits lets a value set on the
		/// owning ItemsControl through SetColumns reach the panel.
		/// </summary>
		public static readonly DependencyProperty ColumnsProperty = DependencyProperty.RegisterAttached("Columns",
			typeof(int), typeof(VirtualizingTilePanel)
			, new FrameworkPropertyMetadata(0, FrameworkPropertyMetadataOptions.AffectsMeasure
			| FrameworkPropertyMetadataOptions.Inherits));
		public int Columns
		{
			get => (int)GetValue(ColumnsProperty);
			set => SetValue(ColumnsProperty, value);
		}
		public static int GetColumns(ItemsControl obj)
		{
			return (int)obj.GetValue(ColumnsProperty);
		}
		public static void SetColumns(ItemsControl obj, int value)
		{
			obj.SetValue(ColumnsProperty, value);
		}
		#endregion "Columns"
		/// <summary>
		/// The class handler sees RequestBringIntoView raised by any descendant, for example a tile
		/// that receives focus, before instance handlers do.
		/// </summary>
		static VirtualizingTilePanel()
		{
			// Register for the RequestBringIntoView event and handle it
			EventManager.RegisterClassHandler(typeof(VirtualizingTilePanel),
				FrameworkElement.RequestBringIntoViewEvent, new RequestBringIntoViewEventHandler(OnRequestBringIntoView));
		}

		/// <summary>
		/// Walks up from the requesting element until the generator recognises a container, since
		/// ItemFromContainer returns UnsetValue for anything else, then scrolls that item's row
		/// into view.
		/// </summary>
		private static void OnRequestBringIntoView(object sender, RequestBringIntoViewEventArgs e)
		{
			// Find the VirtualizingTilePanel
			var panel = (VirtualizingTilePanel)sender;

			// Find the ItemsControl that is displayed by the VirtualizingTilePanel
			var itemsControl = ItemsControl.GetItemsOwner(panel);
			DependencyObject ancestor = e.TargetObject;

			// Search up the visual tree until we find a direct descendant of the VirtualizingTilePanel
			// or until we reach the root of the visual tree
			while (ancestor != null && ancestor != panel)
			{
				object item = itemsControl.ItemContainerGenerator.ItemFromContainer(ancestor);

				// If the ancestor is a container for an item, tell the VirtualizingTilePanel to display it
				if (item != DependencyProperty.UnsetValue)
				{
					panel.BringIndexIntoView(itemsControl.Items.IndexOf(item));
					e.Handled = true;
					break;
				}

				ancestor = VisualTreeHelper.GetParent(ancestor);
			}
		}

		protected override Size MeasureOverride(Size availableSize)
		{
			// Can't measure anything properly if there's no items or the items don't have a size yet.
			if (ChildSize.Height <= 0 || ChildSize.Width <= 0)
			{
				return Size.Empty;
			}

			UpdateScrollInfo(availableSize);

			// Figure out the range of items that are actually visible.
			GetVisibleRange(out int firstVisibleItemIndex, out int lastVisibleItemIndex);
			UIElementCollection childs = InternalChildren;
			// Offset 0 means the item already has a container at Index. Otherwise Index is the
			// last realized container before it, so the new child goes one slot later. Example:
			// items 0–5 realized and first visible item 8 give position (5,3), so childIndex is 6.
			GeneratorPosition itemPos = ItemContainerGenerator.GeneratorPositionFromIndex(firstVisibleItemIndex);

			int childIndex = (itemPos.Offset == 0) ? itemPos.Index : itemPos.Index + 1;

			// Passing true makes already-realized containers come back from GenerateNext, with
			// newlyRealized false, instead of being skipped.
			using (ItemContainerGenerator.StartAt(itemPos, GeneratorDirection.Forward, true))
			{
				// Go through all the items that should be visible (eg. in the viewport) and make sure
				// they have a container
				for (int itemIndex = firstVisibleItemIndex; itemIndex <= lastVisibleItemIndex; ++itemIndex, ++childIndex)
				{
					bool newlyRealized;

					// Get or create the child
					var child = ItemContainerGenerator.GenerateNext(out newlyRealized) as UIElement;
					// Only new containers are inserted, at childIndex, which keeps
					// InternalChildren in item order; ArrangeOverride and CleanUpItems rely on
					// that order.
					if (newlyRealized)
					{
						// Figure out if we need to insert the child at the end or somewhere in the middle
						if (childIndex >= childs.Count)
						{
							AddInternalChild(child);
						}
						else
						{
							InsertInternalChild(childIndex, child);
						}
						ItemContainerGenerator.PrepareItemContainer(child);
					}
					// Measure the child
					child.Measure(ChildSize);
				}
			}

			// Runs after generation, so containers just created for the range are kept and
			// everything outside it is removed.
			CleanUpItems(firstVisibleItemIndex, lastVisibleItemIndex);

			// The desired size counts realized children only; the scrollable size comes from
			// _extent.
			return CalculateExtent(availableSize, childs.Count);
		}

		protected override Size ArrangeOverride(Size finalSize)
		{
			if (DesiredSize.Equals(Size.Empty)) return finalSize;
			UpdateScrollInfo(DesiredSize);

			for (int childIndex = 0; childIndex < Children.Count; childIndex++)
			{
				UIElement child = Children[childIndex];
				// Because children are in item order, generator position (childIndex, 0) maps each
				// child back to its item index.
				int itemIndex = ItemContainerGenerator
					.IndexFromGeneratorPosition(new GeneratorPosition(childIndex, 0));
				ArrangeChild(itemIndex, child, finalSize);
			}

			return finalSize;
		}

		private void CleanUpItems(int minDesiredGenerated, int maxDesiredGenerated)
		{
			// Iterates backwards so removing a child does not shift the indices still to be
			// visited. The generator and the visual children are removed together to keep them in
			// step.
			for (int i = InternalChildren.Count - 1; i >= 0; i--)
			{
				GeneratorPosition childGeneratorPos = new GeneratorPosition(i, 0);
				int itemIndex = ItemContainerGenerator.IndexFromGeneratorPosition(childGeneratorPos);
				if (itemIndex < minDesiredGenerated || itemIndex > maxDesiredGenerated)
				{
					ItemContainerGenerator.Remove(childGeneratorPos, 1);
					RemoveInternalChildRange(i, 1);
				}
			}
		}

		protected override void OnItemsChanged(object sender, ItemsChangedEventArgs args)
		{
			// For Remove, Replace and Move, the reported containers are dropped from the children.
			// Reset scrolls to the top and returns without refreshing scroll info; other actions
			// fall through to recompute the extent with the current viewport.
			switch (args.Action)
			{
				case NotifyCollectionChangedAction.Remove:
				case NotifyCollectionChangedAction.Replace:
				case NotifyCollectionChangedAction.Move:
					RemoveInternalChildRange(args.Position.Index, args.ItemUICount);
					break;
				case NotifyCollectionChangedAction.Reset:
					SetVerticalOffsetInternal(0);
					return;
			}
			UpdateScrollInfo(_viewport);
		}

		protected override void BringIndexIntoView(int index)
		{
			if (index < 0)
			{
				return;
			}

			int maxChildsPerRow = CalculateChildrenPerRow(new Size(ActualWidth, ActualHeight));
			// Integer division gives the row first. Example: index 7 with 3 per row gives row 2,
			// so 400 px when ChildSize.Height is 200. The offset changes only when that row's top
			// is outside the viewport.
			double offsetForIndex = index / maxChildsPerRow * ChildSize.Height;

			if (offsetForIndex < VerticalOffset || offsetForIndex >= VerticalOffset + ViewportHeight)
			{
				SetVerticalOffsetInternal(offsetForIndex);
			}
		}

		private Size CalculateExtent(Size availableSize, int itemCount)
		{
			int childsPerRow = CalculateChildrenPerRow(availableSize);
			// Example: width 650 with 200 px tiles gives 3 per row; 10 items give ceil(3.33) = 4
			// rows, so 600x800.
			return new Size(childsPerRow * ChildSize.Width,
				ChildSize.Height * Math.Ceiling(itemCount / (double)childsPerRow));
		}

		/// <summary>
		/// Turns a cache length into whole rows, rounded up. Pixel divides by row height, so 250 px
		/// at 200 gives 2. Item takes the number as rows directly. Page multiplies by the rows per
		/// viewport.
		/// </summary>
		private int CacheLengthToRowCount(double cacheLength)
		{
			if (cacheLength <= 0)
				return 0;

			double result;
			switch (GetCacheLengthUnit(this))
			{
				default:
				case VirtualizationCacheLengthUnit.Pixel:
					result = cacheLength / ChildSize.Height;
					break;
				case VirtualizationCacheLengthUnit.Item:
					result = cacheLength;
					break;
				case VirtualizationCacheLengthUnit.Page:
					result = cacheLength * Math.Ceiling(_viewport.Height / ChildSize.Height);
					break;
			}

			return (int)Math.Ceiling(result);
		}

		/// <summary>
		/// Example: offset 400, viewport 500, row height 200, 3 per row gives first 2*3=6 and last
		/// ceil(900/200)*3-1=14, before the cache rows widen the range. With no items, last becomes
		/// -1 and the generation loop runs zero times.
		/// </summary>
		private void GetVisibleRange(out int firstVisibleItemIndex, out int lastVisibleItemIndex)
		{
			int maxChildsPerRow = CalculateChildrenPerRow(_extent);
			firstVisibleItemIndex = ((int)Math.Floor(_offset.Y / ChildSize.Height)) * maxChildsPerRow;
			lastVisibleItemIndex = ((int)Math.Ceiling((_offset.Y + _viewport.Height) / ChildSize.Height)) * maxChildsPerRow - 1;

			// Fetch cache numbers (pixels, items or pages)
			VirtualizationCacheLength cacheLength = GetCacheLength(this);

			// Convert the cache numbers into row counts
			firstVisibleItemIndex -= maxChildsPerRow * CacheLengthToRowCount(cacheLength.CacheBeforeViewport);
			lastVisibleItemIndex += maxChildsPerRow * CacheLengthToRowCount(cacheLength.CacheAfterViewport);

			// Make sure it doesn't go too far to the start or end
			firstVisibleItemIndex = Math.Max(0, firstVisibleItemIndex);
			ItemsControl itemsControl = ItemsControl.GetItemsOwner(this);
			int itemCount = itemsControl?.HasItems == true ? itemsControl.Items.Count : 0;
			if (lastVisibleItemIndex >= itemCount)
			{
				lastVisibleItemIndex = itemCount - 1;
			}
		}

		private void ArrangeChild(int itemIndex, UIElement child, Size finalSize)
		{
			int maxChildsPerRow = CalculateChildrenPerRow(finalSize);
			// The offset is row-aligned, so this is the row relative to the top. Example: item 7,
			// 3 per row, offset 400 gives row 0, column 1, so the tile goes at (200, 0). Cache
			// rows above get negative rows and lie outside the visible area.
			int panelRow = (itemIndex / maxChildsPerRow) - (int)(_offset.Y / ChildSize.Height);
			int panelColumn = (itemIndex % maxChildsPerRow);

			child.Arrange(new Rect(panelColumn * ChildSize.Width, panelRow * ChildSize.Height, ChildSize.Width, ChildSize.Height));
		}

		/// <summary>
		/// Always returns at least 1, so the divisions elsewhere never divide by zero. An infinite
		/// width puts all realized children in one row.
		/// </summary>
		private int CalculateChildrenPerRow(Size availableSize)
		{
			// Figure out how many children fit on each row
			if (Columns > 0)
			{
				return Columns;
			}
			if (double.IsPositiveInfinity(availableSize.Width))
			{
				return Math.Max(1, Children.Count);
			}
			return Math.Max(1, (int)Math.Floor(availableSize.Width / ChildSize.Width));
		}

		private void UpdateScrollInfo(Size availableSize)
		{
			ItemsControl itemsControl = ItemsControl.GetItemsOwner(this);

			// See how big we are
			int itemCount = itemsControl?.HasItems == true ? itemsControl.Items.Count : 0;
			Size extent = CalculateExtent(availableSize, itemCount);
			// Adds the viewport height minus one row, so the last row can scroll to the top.
			// Example: viewport 500 and row 200 add 300.
			if (ScrollLastRowToTop && !double.IsInfinity(availableSize.Height))
			{
				extent = new Size(extent.Width, extent.Height + Math.Max(0, availableSize.Height - ChildSize.Height));
			}
			if (extent != _extent)
			{
				_extent = extent;
				ScrollOwner?.InvalidateScrollInfo();
			}
			if (availableSize != _viewport)
			{
				// The viewport is clamped to the extent and to MaxWidth/MaxHeight. ScrollOwner is
				// told only when extent or viewport changed.
				_viewport = new Size(Math.Min(MaxWidth, Math.Min(extent.Width, availableSize.Width)),
					Math.Min(MaxHeight, Math.Min(extent.Height, availableSize.Height)));


				ScrollOwner?.InvalidateScrollInfo();
			}

			// Reapplies the current offset so it is clamped against the new extent, but only when
			// CanVerticallyScroll is true.
			SetVerticalOffset(_offset.Y);
		}

		public ScrollViewer ScrollOwner { get; set; }

		/// <summary>
		/// A hosting ScrollViewer sets this to true unless its HorizontalScrollBarVisibility is
		/// Disabled, which would throw here.
		/// </summary>
		public bool CanHorizontallyScroll
		{
			get
			{
				return false;
			}
			set
			{
				if (value)
				{
					throw new NotSupportedException();
				}
			}
		}

		/// <summary>
		/// A plain CLR property, read at the next UpdateScrollInfo.
		/// </summary>
		public bool ScrollLastRowToTop { get; set; }

		/// <summary>
		/// Set by the ScrollViewer; it gates the public SetVerticalOffset, while internal calls
		/// bypass it.
		/// </summary>
		public bool CanVerticallyScroll { get; set; }

		public double HorizontalOffset
		{
			get
			{
				return _offset.X;
			}
		}

		public double VerticalOffset
		{
			get
			{
				return _offset.Y;
			}
		}

		public double ExtentHeight
		{
			get
			{
				return _extent.Height;
			}
		}

		public double ExtentWidth
		{
			get
			{
				return _extent.Width;
			}
		}

		public double ViewportHeight
		{
			get
			{
				return _viewport.Height;
			}
		}

		public double ViewportWidth
		{
			get
			{
				return _viewport.Width;
			}
		}

		/// <summary>
		/// Line and wheel steps move one row; page steps move one viewport height.
		/// </summary>
		public void LineUp()
		{
			SetVerticalOffset(VerticalOffset - ChildSize.Height);
		}

		public void LineDown()
		{
			SetVerticalOffset(VerticalOffset + ChildSize.Height);
		}

		public void PageUp()
		{
			SetVerticalOffset(VerticalOffset - _viewport.Height);
		}

		public void PageDown()
		{
			SetVerticalOffset(VerticalOffset + _viewport.Height);
		}

		public void MouseWheelUp()
		{
			SetVerticalOffset(VerticalOffset - ChildSize.Height);
		}

		public void MouseWheelDown()
		{
			SetVerticalOffset(VerticalOffset + ChildSize.Height);
		}

		public void LineLeft()
		{
		}

		public void LineRight()
		{
		}

		/// <summary>
		/// Returns an empty rectangle; bringing a tile into view goes through the
		/// RequestBringIntoView class handler instead.
		/// </summary>
		public Rect MakeVisible(Visual visual, Rect rectangle)
		{
			return new Rect();
		}

		public void MouseWheelLeft()
		{
		}

		public void MouseWheelRight()
		{
		}

		public void PageLeft()
		{
		}

		public void PageRight()
		{
		}

		public void SetHorizontalOffset(double offset)
		{
		}

		public void SetVerticalOffset(double offset)
		{
			if (CanVerticallyScroll)
			{
				SetVerticalOffsetInternal(offset);
			}
		}

		protected void SetVerticalOffsetInternal(double offset)
		{
			// Resets to 0 when the offset is negative or all content fits. Past ScrollableHeight
			// it jumps to the last reachable row. Example: extent 1000, viewport 500, row 200
			// gives 500+100=600.
			if (offset < 0 || ViewportHeight >= ExtentHeight)
			{
				offset = 0;
			}
			else
			{
				if (ScrollOwner != null && offset >= ScrollOwner.ScrollableHeight && ScrollOwner.ScrollableHeight != 0)
				{
					offset = ExtentHeight - ViewportHeight + (ViewportHeight % ChildSize.Height);
				}
			}
			if (!Equals(_offset.Y, offset))
			{
				// Snaps down to a row boundary, so 450 becomes 400, and invalidates measure so the
				// newly visible rows are realized.
				_offset.Y = offset - (offset % ChildSize.Height);

				ScrollOwner?.InvalidateScrollInfo();
				InvalidateMeasure();
			}
		}

		/// <summary>
		/// Extent and viewport are in device-independent pixels; _offset.X stays 0 since horizontal
		/// offsets are ignored.
		/// </summary>
		private Size _extent = new Size(0, 0);
		private Size _viewport = new Size(0, 0);
		private Point _offset;
	}
}
