using System.Windows;
using System.Windows.Controls;

namespace Eltador.Core.Gui
{
	/// <summary>
	/// Attached properties and routed events that let TreeViewItem styles react to header hover,
	/// multi-selection and highlighting. Setting IsMouseOverHeader is coerced to false while the
	/// item itself is not under the mouse. Each change of its effective value raises
	/// MouseEnterHeader or MouseLeaveHeader on that item. IsMultiSelected and IsHighlighted are
	/// plain boolean flags with no callbacks here.
	/// </summary>
	public static class TreeViewThemes
	{
		#region Routed Events.

		/// <summary>
		/// Direct routing invokes handlers only on the item that raised the event, so nested items
		/// in a tree do not receive their children's hover events.
		/// </summary>
		public static readonly RoutedEvent MouseEnterHeaderEvent = EventManager
			.RegisterRoutedEvent("MouseEnterHeader", RoutingStrategy.Direct, typeof(RoutedEventHandler),
				typeof(TreeViewThemes));
		public static readonly RoutedEvent MouseLeaveHeaderEvent = EventManager
			.RegisterRoutedEvent("MouseLeaveHeader", RoutingStrategy.Direct, typeof(RoutedEventHandler),
				typeof(TreeViewThemes));

		/// <summary>
		/// The static Add/Remove handler pair is the WPF pattern that lets XAML attach handlers
		/// with TreeViewThemes.MouseEnterHeader syntax.
		/// </summary>
		public static void AddMouseEnterHeaderHandler(TreeViewItem tvi, RoutedEventHandler handler)
		{
			tvi.AddHandler(MouseEnterHeaderEvent, handler);
		}

		public static void RemoveMouseEnterHeaderHandler(TreeViewItem tvi, RoutedEventHandler handler)
		{
			tvi.RemoveHandler(MouseEnterHeaderEvent, handler);
		}

		public static void AddMouseLeaveHeaderHandler(TreeViewItem tvi, RoutedEventHandler handler)
		{
			tvi.AddHandler(MouseLeaveHeaderEvent, handler);
		}

		public static void RemoveMouseLeaveHeaderHandler(TreeViewItem tvi, RoutedEventHandler handler)
		{
			tvi.RemoveHandler(MouseLeaveHeaderEvent, handler);
		}

		#endregion Routes Events.

		#region IsMouseOverHeader Dependency Property.

		/// <summary>
		/// The default is false. Coercion is evaluated when the value is set or CoerceValue is
		/// called, not on its own when IsMouseOver changes.
		/// </summary>
		public static readonly DependencyProperty IsMouseOverHeaderProperty = DependencyProperty
			.RegisterAttached("IsMouseOverHeader", typeof(bool), typeof(TreeViewThemes),
				new PropertyMetadata(false, OnIsMouseOverHeaderChanged, CoerceIsMouseOverHeader));

		public static bool GetIsMouseOverHeader(TreeViewItem tvi)
		{
			return (bool)tvi.GetValue(IsMouseOverHeaderProperty);
		}

		public static void SetIsMouseOverHeader(TreeViewItem tvi, bool value)
		{
			tvi.SetValue(IsMouseOverHeaderProperty, value);
		}

		private static object CoerceIsMouseOverHeader(DependencyObject d, object baseValue)
		{
			// Is the treeviewitem not hovered over at the moment? Then it can't be hovered over its header.
			if (!((TreeViewItem)d).IsMouseOver)
			{
				return false;
			}
			return baseValue;
		}

		/// <summary>
		/// WPF calls this only when the coerced effective value actually changes, so setting true
		/// twice raises one MouseEnterHeader, and a true that is coerced to false raises nothing if
		/// the value was already false.
		/// </summary>
		private static void OnIsMouseOverHeaderChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var tvi = (TreeViewItem)d;
			bool newValue = (bool)e.NewValue;
			tvi.RaiseEvent(new RoutedEventArgs(newValue ? MouseEnterHeaderEvent : MouseLeaveHeaderEvent));
		}

		#endregion IsMouseOverHeader Dependency Property.

		#region IsMultiSelected Dependency Property.

		/// <summary>
		/// Stored per item with default false; no shown code reacts to it, and any effect comes
		/// from whatever reads it.
		/// </summary>
		public static readonly DependencyProperty IsMultiSelectedProperty = DependencyProperty
			.RegisterAttached("IsMultiSelected", typeof(bool), typeof(TreeViewThemes),
				new PropertyMetadata(false));

		public static bool GetIsMultiSelected(TreeViewItem obj)
		{
			return (bool)obj.GetValue(IsMultiSelectedProperty);
		}

		public static void SetIsMultiSelected(TreeViewItem obj, bool value)
		{
			obj.SetValue(IsMultiSelectedProperty, value);
		}

		#endregion IsMultiSelected Dependency Property.

		#region IsHighlighted Dependency Property.

		/// <summary>
		/// Same shape as IsMultiSelected: a default false flag on TreeViewItem with no change
		/// callback.
		/// </summary>
		public static readonly DependencyProperty IsHighlightedProperty = DependencyProperty.RegisterAttached
		(
			"IsHighlighted",
			typeof(bool),
			typeof(TreeViewThemes),
			new PropertyMetadata(false)
		);

		public static bool GetIsHighlighted(TreeViewItem obj)
		{
			return (bool)obj.GetValue(IsHighlightedProperty);
		}

		public static void SetIsHighlighted(TreeViewItem obj, bool value)
		{
			obj.SetValue(IsHighlightedProperty, value);
		}

		#endregion IsHighlighted Dependency Property.
	}
}
