using System;
using System.Windows;
using Size = System.Windows.Size;

namespace Eltador.Gui.Extensions {
    public static class VisualFrameworkElementExtension {
        public static Size GetNativeSize(this FrameworkElement visual) {
            // Get the DPI of the screen, considering monitor specific changes.
            PresentationSource source = PresentationSource.FromVisual(visual);
            
            // FromVisual returns null when the element is not connected to a presentation source,
            // for example before it is shown or after its window closes.
            if (source == null) {
                throw new InvalidOperationException("Cannot calculate native size at this time. The element's window may have closed.");
            }

            // Transform the visual's width and height to device pixels
            var nativeSize = source.CompositionTarget.TransformToDevice.Transform(new System.Windows.Vector(visual.ActualWidth, visual.ActualHeight));

            // Example: a 100x50 element at 144 DPI (1.5 scale) gives 150x75 device pixels.
            return (Size) nativeSize;
        }
    }
}
