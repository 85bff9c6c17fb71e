/*
 * Builds the view-list window with a new view model and places it like a dropdown. It goes below
 * the element under the mouse, or at the cursor when no element is found. Show reads the source
 * bounds first, then sets the DataContext and position inside the Create callback, and finally
 * shows the window through its own dispatcher. PositionPopup compares the window against the
 * screen in device pixels and flips it above or to the left when it would run past the bottom or
 * right edge.
 */
namespace Eltador.Gui.ViewManagement.Cad
{
    using System;
    using System.Drawing;
    using System.Windows;
    using System.Windows.Input;
    using System.Windows.Interop;
    using System.Windows.Media;
    using System.Windows.Threading;
    using Eltador.Gui.WindowManagement;
    using Application = System.Windows.Application;
    using Control = System.Windows.Forms.Control;
    using FrameworkElement = System.Windows.FrameworkElement;
    using HorizontalAlignment = System.Windows.HorizontalAlignment;
    using Point = System.Windows.Point;
    using Rectangle = System.Drawing.Rectangle;
    using Size = System.Windows.Size;
    using SystemParameters = System.Windows.SystemParameters;
    using UIElement = System.Windows.UIElement;
    using VerticalAlignment = System.Windows.VerticalAlignment;

    public class ViewListWindowFactory : WindowFactoryBase<ViewListWindow>, IViewListWindowFactory
    {
        private readonly Func<ViewListViewModel> _viewModelFactory;

        private readonly ISourceBoundsProvider _sourceBoundsProvider;


        public ViewListWindowFactory(Func<ViewListViewModel> viewModelFactory, ISourceBoundsProvider sourceBoundsProvider)
        {
            _viewModelFactory = viewModelFactory;
            _sourceBoundsProvider = sourceBoundsProvider;
        }

        public void Show()
        {
            // Read before Create, so the bounds come from whatever is under the mouse at call
            // time.
            Rect uiElementOrigin = GetSourceBounds();

            var viewListWindow = Create(window =>
            {
                window.DataContext = _viewModelFactory();
                PositionPopup(window, uiElementOrigin);
            });

            viewListWindow.Dispatcher.InvokeAsync(viewListWindow.Show);
        }

        private void PositionPopup(ViewListWindow window, Rect bounds)
        {
            var transformToDevice = GetTransformToDevice();

            // Left and Top are in device-independent units. For bounds at (100, 200) with size
            // 80×30, the window starts at Left 100, Top 230.
            window.Left = bounds.X;
            window.Top = bounds.Y + bounds.Size.Height;

            var windowPointDevice = transformToDevice.Transform(new Point(window.Left, window.Top));
            // Width and height are transformed as a point, so only the DPI scale applies, with no
            // offset.
            var windowSizeDevice = transformToDevice.Transform(new Point(window.Width, window.Height));
            Rectangle screen = ScreenHelper.GetScreenFromPoint(windowPointDevice);


            // The threshold is a third of the screen height: on a screen 1080 high, a Top of 360
            // or less never flips upward.
            bool lowerThanHalfScreen = window.Top > (screen.Height / 3.0);
            bool lowerOutOfScreen = (windowPointDevice.Y + windowSizeDevice.Y) > (screen.Top + screen.Height);

            if (lowerThanHalfScreen && lowerOutOfScreen)
            {
                // Flipped above the source, so the window's bottom edge meets the source's top
                // edge.
                window.Top = bounds.Y - window.Height;
            }


            bool righterOutOfScreen = (windowPointDevice.X + windowSizeDevice.X) > (screen.Left + screen.Width);

            if (righterOutOfScreen)
            {
                // Shifted left so the window's right edge meets the source's left edge.
                window.Left = bounds.X - window.Width;
            }
        }

        private Matrix GetTransformToDevice()
        {
            // A temporary HwndSource exists only to read the DPI transform; the Matrix is a struct
            // copied out before disposal.
            using (HwndSource source = new HwndSource(new HwndSourceParameters()))
            {
                return source.CompositionTarget.TransformToDevice;
            }
        }

        private Rect GetSourceBounds()
        {
            FrameworkElement directlyOver = Mouse.DirectlyOver as FrameworkElement;
            if (directlyOver != null)
            {
                // The provider picks which element supplies the bounds. PointToScreen gives device
                // pixels, which are mapped back to DIPs through the element's presentation source,
                // or used unchanged if it has none.
                UIElement uiElementOrigin = _sourceBoundsProvider.GetBoundsSource(directlyOver);
                Point locationInScreenCoordinates = uiElementOrigin.PointToScreen(new Point(0, 0));

                return new Rect(PresentationSource.FromVisual(directlyOver)?.CompositionTarget?.TransformFromDevice.Transform(locationInScreenCoordinates) ?? locationInScreenCoordinates, uiElementOrigin.RenderSize);
            }

            Point GetMousePositionWindowsForms()
            {
                // Control.MousePosition is in screen pixels and is converted with the transform of
                // the HwndTarget over WindowRecord.Handle.
                var point = Control.MousePosition;
                var screenDipPosition = new Point(point.X, point.Y);

                using (var source = new HwndTarget(WindowRecord.Handle))
                {
                    var transformFromDevice = source.TransformFromDevice;
                    return transformFromDevice.Transform(screenDipPosition);
                }
            }

            // Zero size means PositionPopup places the window's top-left corner at the cursor.
            return new Rect(GetMousePositionWindowsForms(), new Size(0, 0));
        }
    }
}
