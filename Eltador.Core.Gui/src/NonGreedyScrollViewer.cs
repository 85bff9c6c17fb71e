/*
 * A ScrollViewer that leaves mouse-wheel events unhandled when it cannot scroll any further in the
 * wheel's direction, so the bubbling event reaches an outer scroll viewer.
 */
using System.Windows.Controls;
using System.Windows.Input;

namespace Eltador.Core.Gui
{
    public class NonGreedyScrollViewer : ScrollViewer
    {
        protected override void OnMouseWheel(MouseWheelEventArgs e)
        {
            // Choose not to handle this event when current scrolling is locked.
            if (VerticalScrollBarVisibility == ScrollBarVisibility.Disabled || (e.Delta > 0 && VerticalOffset == 0) ||
                (e.Delta < 0 && VerticalOffset + ViewportHeight >= ExtentHeight))
            {
                // Example: at the top (VerticalOffset 0) with the wheel turned up (Delta > 0),
                // base is not called, e.Handled stays false and a parent gets the event.
                return;
            }

            base.OnMouseWheel(e);
        }
    }
}
