using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace Eltador.Gui.WindowManagement
{
    /// <summary>
    /// Covers an element with a shaded layer that holds other content and takes the input meant for
    /// the element below.
    /// </summary>
    internal sealed class OverlayAdorner : Adorner
    {
        private readonly FrameworkElement _child;

        private OverlayAdorner(UIElement adornedElement, FrameworkElement child) : base(adornedElement)
        {
            _child = child;
            AddVisualChild(child);
        }

        /// <summary>
        /// Puts the overlay over the element, or over a window's content; null when the element has
        /// no adorner layer yet (not loaded).
        /// </summary>
        public static OverlayAdorner Show(DependencyObject element, FrameworkElement content)
        {
            UIElement target = element is Window window ? window.Content as UIElement : element as UIElement;
            AdornerLayer layer = target == null ? null : AdornerLayer.GetAdornerLayer(target);
            if (layer == null)
            {
                return null;
            }
            var host = new System.Windows.Controls.Border
            {
                Background = new SolidColorBrush(Color.FromArgb(0xB0, 0xFF, 0xFF, 0xFF)),
                Child = content
            };
            var adorner = new OverlayAdorner(target, host);
            layer.Add(adorner);
            return adorner;
        }

        public void Remove()
        {
            AdornerLayer.GetAdornerLayer(AdornedElement)?.Remove(this);
        }

        protected override int VisualChildrenCount => 1;

        protected override Visual GetVisualChild(int index) => _child;

        protected override Size MeasureOverride(Size constraint)
        {
            _child.Measure(AdornedElement.RenderSize);
            return AdornedElement.RenderSize;
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            _child.Arrange(new Rect(finalSize));
            return finalSize;
        }
    }
}
