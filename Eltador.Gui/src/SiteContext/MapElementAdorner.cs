using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using Eltador.Gui.Api.Renderer;

namespace Eltador.Gui.SiteContext
{
	/// <summary>
	/// Abstract base class for <see cref="MapElement"/> adorners, which handles the map adorning and <see cref="DynamicCursor"/> creation.
	/// </summary>
	[TemplateVisualState(Name = IdleState)]
	[TemplateVisualState(Name = MouseOverState)]
	[TemplateVisualState(Name = DraggingState)]
	public abstract class MapElementAdorner : Adorner
	{
		/// <summary>
		/// Visual state for when the <see cref="MapElement"/> isn't being interacted with.
		/// </summary>
		public const string IdleState = "Idle";

		/// <summary>
		/// Visual state for when the <see cref="MapElement"/> is highlighted.
		/// </summary>
		public const string MouseOverState = "MouseOver";

		/// <summary>
		/// Visual state for when the <see cref="MapElement"/> is being dragged.
		/// </summary>
		public const string DraggingState = "Dragging";

		/// <summary>
		/// Routed event raised when the mouse is released while the adorner has capture.
		/// </summary>
		public static readonly RoutedEvent ConfirmMapTransformEvent =
			EventManager.RegisterRoutedEvent("ConfirmMapTransform", RoutingStrategy.Direct,
			typeof(RoutedEventHandler), typeof(MapElementAdorner));

		/// <summary>
		/// Identifies the <see cref="CursorDrawing"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty CursorDrawingProperty =
			DependencyProperty.Register(nameof(CursorDrawing), typeof(Drawing), typeof(MapElementAdorner));

		private DynamicCursor _cursor;

		/// <summary>
		/// Cursor graphic to draw when hovering over the <see cref="Adorner.AdornedElement"/>.
		/// </summary>
		public Drawing CursorDrawing
		{
			get => (Drawing)GetValue(CursorDrawingProperty);
			set => SetValue(CursorDrawingProperty, value);
		}

		/// <summary>
		/// Initialises a new instance of the <see cref="MapElementAdorner"/> class.
		/// </summary>
		/// <param name="adornedElement">The element to bind the adorner to.</param>
		protected MapElementAdorner(MapElement adornedElement)
			: base(adornedElement)
		{
			UpdateVisualState();
		}

		static MapElementAdorner()
		{
			// Cursors.None hides the system cursor over the adorner so that the DynamicCursor
			// drawing is the only pointer shown.
			FrameworkElement.CursorProperty.OverrideMetadata(typeof(MapElementAdorner),
				new FrameworkPropertyMetadata(Cursors.None));
		}

		/// <inheritdoc />
		protected override void OnKeyDown(KeyEventArgs e)
		{
			base.OnKeyDown(e);

			// Escape cancels only while this adorner holds capture, so a key press during plain
			// hover is left for other handlers. OnCancelDrag runs before EndDrag so the subclass
			// can restore state while the drag is still in progress.
			if (!e.Handled && e.Key == Key.Escape && IsMouseCaptured)
			{
				OnCancelDrag();
				EndDrag();
				e.Handled = true;
			}
		}

		/// <inheritdoc />
		protected override void OnMouseDown(MouseButtonEventArgs e)
		{
			base.OnMouseDown(e);

			if (!e.Handled && e.LeftButton == MouseButtonState.Pressed)
			{
				// Focusable is switched on only for the drag so that the Escape key reaches this
				// adorner; EndDrag turns it off again.
				Focusable = true;
				Focus();
				CaptureMouse();
				UpdateVisualState();
			}
		}

		/// <inheritdoc />
		protected override void OnMouseEnter(MouseEventArgs e)
		{
			base.OnMouseEnter(e);

			UpdateVisualState();

			// The cursor is created lazily on first hover and then reused. OnMouseLeave and
			// OnMouseMove assume it already exists, because an enter always precedes them.
			_cursor ??= CreateCursor();
			_cursor.IsVisible = true;
		}

		/// <inheritdoc />
		protected override void OnMouseLeave(MouseEventArgs e)
		{
			base.OnMouseLeave(e);

			UpdateVisualState();
			_cursor.IsVisible = false;
		}

		/// <inheritdoc />
		protected override void OnMouseMove(MouseEventArgs e)
		{
			base.OnMouseMove(e);

			Point position = PointToScreen(e.GetPosition(this));
			_cursor.Position = position;
		}

		/// <inheritdoc />
		protected override void OnMouseUp(MouseButtonEventArgs e)
		{
			base.OnMouseUp(e);

			// The confirm event is raised only when a capture taken in OnMouseDown ends, and it is
			// raised on the adorned element rather than on the adorner.
			if (!e.Handled && e.LeftButton == MouseButtonState.Released && IsMouseCaptured)
			{
				EndDrag();
				AdornedElement.RaiseEvent(new RoutedEventArgs(ConfirmMapTransformEvent));
			}
		}

		/// <summary>
		/// Capture is released before the visual state is updated, so the state falls back to
		/// MouseOver or Idle instead of staying on Dragging.
		/// </summary>
		private void EndDrag()
		{
			ReleaseMouseCapture();
			UpdateVisualState();
			Focusable = false;
		}

		/// <summary>
		/// Updates the visual state of the adorner based on its mouse interaction.
		/// </summary>
		/// <seealso cref="IdleState"/>
		/// <seealso cref="MouseOverState"/>
		/// <seealso cref="DraggingState"/>
		private void UpdateVisualState()
		{
			string state = IdleState;

			// Capture takes priority over hover, so the adorner shows Dragging even when the
			// pointer moves off the element mid-drag.
			if (IsMouseCaptured)
				state = DraggingState;
			else if (IsMouseOver)
				state = MouseOverState;

			// Transitions are animated only once the adorner is loaded; the call from the
			// constructor jumps straight to the state.
			VisualStateManager.GoToElementState(this, state, IsLoaded);
		}

		/// <summary>
		/// Called when the user has cancelled the mouse drag by pressing the <kbd>ESC</kbd> key.
		/// </summary>
		protected abstract void OnCancelDrag();

		/// <summary>
		/// Called when the mouse has entered the <see cref="Adorner.AdornedElement"/>.
		/// </summary>
		/// <returns>A new instance of the <see cref="DynamicCursor"/> class.</returns>
		protected abstract DynamicCursor CreateCursor();
	}
}
