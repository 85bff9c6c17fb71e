using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Eltador.Gui;
using Eltador.Gui.WindowManagement;

namespace Eltador.Gui.Assets
{
    /// <summary>
    /// Contains base properties and functionality for asset library and geometry library content tiles.
    /// </summary>
    public class AssetLibraryTileBase : UserControl
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="AssetLibraryTileBase" /> class.
        /// </summary>
        public AssetLibraryTileBase()
        {
            // The check reruns on every hover, so a tile that was scrolled or moved to another
            // monitor gets fresh hidden and flipped values.
            MouseEnter += OnTilePointerEntered;
        }

        #endregion

        #region Fields

        /// <summary>
        /// Registered as attached and inherited, so setting it once on a container turns the popup
        /// off for every tile beneath it.
        /// </summary>
        public static readonly DependencyProperty PopupDisabledProperty
            = DependencyProperty.RegisterAttached("PopupDisabled", typeof (bool), typeof (AssetLibraryTileBase),
                new FrameworkPropertyMetadata(default(bool), FrameworkPropertyMetadataOptions.Inherits));

        public static readonly DependencyProperty PopupHiddenProperty
            = DependencyProperty.Register("PopupHidden", typeof (bool),
                typeof (AssetLibraryTileBase), new PropertyMetadata(default(bool)));

        public static readonly DependencyProperty PopupFlippedProperty
            = DependencyProperty.Register("PopupFlipped", typeof (bool),
                typeof (AssetLibraryTileBase), new PropertyMetadata(default(bool)));

        protected const int ScreenEdgePadding = 10;                 // Pixel padding before the popup reaches the screen edge
        protected const int VisibilityThreshold = 132;              // Pixel threshold for when the popup is fully shown/hidden on screen
        /// <summary>
        /// These sizes only feed the edge checks; if they differ from the XAML popup, the checks
        /// misjudge when it reaches the edge.
        /// </summary>
        public static readonly double PoupupDimensionWidth = 270;   // Set the same as the Popup control in XAML
        public static readonly double PoupupDimensionHeight = 134;  // Set the same as the Popup control in XAML
        #endregion

        #region Properties

        #region Static

        /// <summary>
        /// Helper for attaching the <see cref="PopupDisabledProperty" /> attached dependency property with  a simple bool return value.
        /// </summary>
        /// <param name="obj"></param>
        public static bool GetPopupDisabled(DependencyObject obj)
        {
            return (bool) obj.GetValue(PopupDisabledProperty);
        }

        /// <summary>
        /// Helper for attaching the <see cref="PopupDisabledProperty" /> attached dependency property with a simple bool input value.
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="value"></param>
        public static void SetPopupDisabled(DependencyObject obj, bool value)
        {
            obj.SetValue(PopupDisabledProperty, value);
        }

        #endregion

        /// <summary>
        /// Gets or sets a value indicating whether the popup is disabled.
        /// </summary>
        public bool PopupDisabled
        {
            get { return (bool) GetValue(PopupDisabledProperty); }
            set { SetValue(PopupDisabledProperty, value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the popup is hidden.
        /// </summary>
        public bool PopupHidden
        {
            get { return (bool) GetValue(PopupHiddenProperty); }
            set { SetValue(PopupHiddenProperty, value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the popup is flipped along the horizontal center axis.
        /// </summary>
        public bool PopupFlipped
        {
            get { return (bool) GetValue(PopupFlippedProperty); }
            set { SetValue(PopupFlippedProperty, value); }
        }

        #endregion

        #region Methods

        private void OnTilePointerEntered(object sender, MouseEventArgs args)
        {
            // Check the on-screen popup position and flip if necessary
            Point topLeft = PointToScreen(new Point(0, 0));
            // Subtracting this screen's origin makes both sums relative to the monitor under the
            // tile, which keeps multi-monitor layouts correct.
            System.Drawing.Rectangle fromPoint = ScreenHelper.GetScreenFromPoint(topLeft);
            double pointY = topLeft.Y + PoupupDimensionHeight + ScreenEdgePadding - fromPoint.Y;
            double pointX = topLeft.X + PoupupDimensionWidth + ScreenEdgePadding - fromPoint.X;

            // Example on a 1920x1080 screen at the origin: a tile at (1700, 900) gives pointY 1044
            // and pointX 1980. That is flipped and still shown, because the overflow of 60 is at
            // most 132. A tile at x 1800 overflows by 160 and is hidden.
            PopupHidden = pointY > fromPoint.Height || pointX - fromPoint.Width > VisibilityThreshold;
            // Flipping starts as soon as the popup plus padding passes the right edge. Hiding
            // needs the larger overflow checked above.
            PopupFlipped = pointX > fromPoint.Width;
        }

        #endregion
    }
}
