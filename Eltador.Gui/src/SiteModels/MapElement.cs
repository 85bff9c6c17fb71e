using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using Eltador.SiteModels.Geocoding;
using Eltador.SiteModels.Maps;

namespace Eltador.Gui.SiteModels
{
    /// <summary>
    /// Represents an element that can be placed on the map.
    /// </summary>
    public abstract class MapElement : FrameworkElement
    {
        /// <summary>
        /// The binding expression for the map navigator.
        /// </summary>
        private readonly BindingExpression _mapNavigatorBinding;

        /// <summary>
        /// Causes visuals that depend on the map to refresh.
        /// </summary>
        private static readonly DependencyProperty MapStatusProperty =
            DependencyProperty.Register(
                "MapStatus",
                typeof(uint),
                typeof(MapElement),
                new FrameworkPropertyMetadata(
                    0u,
                    FrameworkPropertyMetadataOptions.AffectsRender,
                    OnMapStatusChanged));

        /// <summary>
        /// Initializes a new instance of the <see cref="MapElement"/> class.
        /// </summary>
        protected MapElement()
        {
            // Track props on the map navigator.
            MultiBinding multiBinding = new MultiBinding
            {
                Converter = new MapStatusConverter(),
            };

            // Each binding finds the nearest MapNavigator ancestor. Without one, ResolvedSource is
            // null and GetOwner returns null, and ZoomLevel, CentrePoint and Bounds then throw.
            void AddProperty(DependencyProperty property)
            {
                multiBinding.Bindings.Add(new Binding
                {
                    Path = new PropertyPath(property),
                    RelativeSource = new RelativeSource { AncestorType = typeof(MapNavigator) },
                });
            }

            // A change to any of these three navigator properties re-runs the converter.
            AddProperty(MapNavigator.CentrePointProperty);
            AddProperty(MapNavigator.ZoomLevelProperty);
            AddProperty(MapNavigator.BoundsProperty);
            // The converter returns a new count on every call, so MapStatus changes and triggers a
            // re-render and OnMapStatusChanged whatever the navigator values are. Its first result
            // is 0, equal to the default, so the first conversion raises no change. Each element
            // has its own converter and counter.
            MultiBindingExpression multiExpression = (MultiBindingExpression)SetBinding(
                MapStatusProperty,
                multiBinding);
            // All three bindings share one source, so the first is enough to find the navigator.
            _mapNavigatorBinding = (BindingExpression)multiExpression.BindingExpressions[0];
        }

        /// <summary>
        /// Initializes the <see cref="MapElement"/> class.
        /// </summary>
        static MapElement()
        {
            ClipToBoundsProperty.OverrideMetadata(typeof(MapPin), new PropertyMetadata(true));
        }

        /// <summary>
        /// Handles changes in the map status property.
        /// </summary>
        /// <param name="d">The dependency object.</param>
        /// <param name="e">The event arguments.</param>
        private static void OnMapStatusChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((MapElement)d).OnMapStatusChanged();
        }

        /// <summary>
        /// Gets the zoom level of the map.
        /// </summary>
        protected int ZoomLevel => GetOwner().ZoomLevel;

        /// <summary>
        /// Gets the center point of the map.
        /// </summary>
        protected GeocodingPoint CentrePoint => GetOwner().CentrePoint;

        /// <summary>
        /// Gets the bounds of the map.
        /// </summary>
        protected GeocodingBounds Bounds => GetOwner().Bounds;

        /// <summary>
        /// Attempts to get the render transform for a given geocoding point.
        /// </summary>
        /// <param name="geocodingPoint">The geocoding point.</param>
        /// <param name="transform">The resulting transform.</param>
        /// <returns>True if the transform is successfully obtained; otherwise, false.</returns>
        protected bool TryGetRenderTransform(GeocodingPoint geocodingPoint, out Transform transform)
        {
            // Ensure the arrange has been processed so we get the right transform.
            MapNavigator navigator = GetOwner();
            // Callers treat false as "draw nothing". This also covers an element with no
            // MapNavigator ancestor.
            if (navigator is null || !navigator.IsArrangeValid)
            {
                transform = null;
                return false;
            }

            // Find the offset between the location and the centre, in pixels.
            Point tileLocation = GeographicTileSpaceConverter.GetTileLocation(geocodingPoint, navigator.ZoomLevel);
            // Subtracting the tile distance to the graphical centre turns the map centre into the
            // tile location of the navigator's origin.
            Point centreTileLocation = GeographicTileSpaceConverter.GetTileLocation(
                navigator.CentrePoint,
                navigator.ZoomLevel)
                - navigator.GetTilesToGraphicalCentre();
            // Tile units become pixels at 256 per tile: an offset of 0.5 tile is 128 pixels.
            const int scalar = 256;
            Vector physicalOffset = (tileLocation - centreTileLocation) * scalar;

            TransformGroup transformGroup = new TransformGroup();
            // The cast needs TransformToDescendant to return an affine Transform, and this element
            // must be a descendant of the navigator.
            transformGroup.Children.Add((Transform)navigator.TransformToDescendant(this));
            transformGroup.Children.Add(new TranslateTransform(physicalOffset.X, physicalOffset.Y));
            transform = transformGroup;

            return true;
        }

        /// <summary>
        /// Handles changes in the map status.
        /// </summary>
        protected virtual void OnMapStatusChanged()
        {
        }

        /// <summary>
        /// Gets the owner map navigator of the map element.
        /// </summary>
        /// <returns>The owner map navigator.</returns>
        public MapNavigator GetOwner() => (MapNavigator)_mapNavigatorBinding.ResolvedSource;

        /// <summary>
        /// A converter that increments its counter each time the conversion function is invoked.
        /// </summary>
        private class MapStatusConverter : IMultiValueConverter
        {
            /// <summary>
            /// The counter for map status changes.
            /// </summary>
            private uint _counter;

            /// <summary>
            /// Converts the values to the map status.
            /// </summary>
            /// <param name="values">The values to convert.</param>
            /// <param name="targetType">The target type.</param>
            /// <param name="parameter">The conversion parameter.</param>
            /// <param name="culture">The culture.</param>
            /// <returns>The converted map status.</returns>
            public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture) => _counter++;

            /// <summary>
            /// Converts the map status back to the source values.
            /// </summary>
            /// <param name="value">The value to convert back.</param>
            /// <param name="targetTypes">The target types.</param>
            /// <param name="parameter">The conversion parameter.</param>
            /// <param name="culture">The culture.</param>
            /// <returns>An array of source values.</returns>
            public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
                => throw new NotSupportedException();
        }
    }
}
