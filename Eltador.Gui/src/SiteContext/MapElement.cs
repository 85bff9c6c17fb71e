/*
 * Base for map-placed elements that find their MapNavigator ancestor through bindings and react to
 * its view. A MultiBinding over the navigator's centre, zoom and bounds feeds a converter that
 * returns a new counter value on each evaluation, so a change to any of the three changes
 * MapStatus, requests a render and calls OnMapStatusChanged. Subclasses read ZoomLevel,
 * CentrePoint and Bounds from the navigator and use TryGetRenderTransform to place a geographic
 * point in their own coordinates.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using Eltador.SiteContext;
using Eltador.SiteContext.Geocoding;
using Eltador.SiteContext.Maps;

namespace Eltador.Gui.SiteContext
{
    public abstract class MapElement : FrameworkElement
    {
        readonly BindingExpression _mapNavigatorBinding;

        /// <summary>
        /// Carries no map data; its only use is to change whenever the navigator's view does.
        /// </summary>
        static readonly DependencyProperty MapStatusProperty =
            DependencyProperty.Register(
                nameof(MapStatus),
                typeof(uint),
                typeof(MapElement),
                new FrameworkPropertyMetadata(
                    0u,
                    FrameworkPropertyMetadataOptions.AffectsRender,
                    MapStatusChanged));

        uint MapStatus => (uint)GetValue(MapStatusProperty);

        static void MapStatusChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((MapElement)d).OnMapStatusChanged();
        }

        protected int ZoomLevel => GetOwner().ZoomLevel;
        protected GeocodingPoint CentrePoint => GetOwner().CentrePoint;
        protected GeocodingBounds Bounds => GetOwner().Bounds;

        protected MapElement()
        {
            // Each element gets its own converter, so each element has its own counter.
            var multiBinding = new MultiBinding { Converter = new MapStatusConverter() };

            Add(MapNavigator.CentrePointProperty);
            Add(MapNavigator.ZoomLevelProperty);
            Add(MapNavigator.BoundsProperty);

            var binding = (MultiBindingExpression)SetBinding(MapStatusProperty, multiBinding);
            // The first child binding is kept because its ResolvedSource is the MapNavigator
            // ancestor that GetOwner returns; all three child bindings search for the same
            // ancestor type.
            _mapNavigatorBinding = (BindingExpression)binding.BindingExpressions![0];

            void Add(DependencyProperty property) =>
                multiBinding.Bindings.Add(
                    new Binding
                    {
                        Path = new(property),
                        RelativeSource = new() { AncestorType = typeof(MapNavigator) }
                    });
        }
        
        static MapElement()
        {
            ClipToBoundsProperty.OverrideMetadata(typeof(MapPin), new PropertyMetadata(true));
        }

        protected virtual void OnMapStatusChanged()
        {
        }

        protected bool TryGetRenderTransform(GeocodingPoint geocodingPoint, out System.Windows.Media.Transform? transform)
        {
            var owner = GetOwner();

            // Fails until an owner is found and its arrange pass is valid.
            if (owner == null || !owner.IsArrangeValid)
            {
                transform = null;
                return false;
            }

            var tilePoint = GeographicTileSpaceConverter.GetTileLocation(geocodingPoint, owner.ZoomLevel).ToPoint();
            // The centre's tile position minus GetTilesToGraphicalCentre gives the reference that
            // the point's tile position is measured from.
            var centerTilePoint =
                GeographicTileSpaceConverter.GetTileLocation(owner.CentrePoint, owner.ZoomLevel).ToPoint() -
                owner.GetTilesToGraphicalCentre();

            // Tiles are 256 pixels, so a point 1.5 tiles right of the reference lands 384 pixels
            // to the right.
            var offset = (tilePoint - centerTilePoint) * 256;
            // Children apply in order: the navigator-to-element mapping first, then the tile
            // offset.
            transform = new TransformGroup
            {
                Children =
                {
                    (System.Windows.Media.Transform)owner.TransformToDescendant(this),
                    new TranslateTransform(offset.X, offset.Y)
                }
            };
            
            return true;
        }

        /// <summary>
        /// Null while the relative-source binding has not resolved.
        /// </summary>
        public MapNavigator GetOwner() => (MapNavigator)_mapNavigatorBinding.ResolvedSource;

        class MapStatusConverter : IMultiValueConverter
        {
            uint _counter;

            /// <summary>
            /// Post-increment returns the old value and then counts up, so each evaluation yields a
            /// value different from the one before; the first call yields 0, equal to the
            /// property's default, so that first evaluation raises no change.
            /// </summary>
            public object? Convert(object?[] values, Type targetType, object? parameter, CultureInfo culture) =>
                _counter++;

            /// <summary>
            /// Values only flow from the navigator to the element.
            /// </summary>
            public object?[] ConvertBack(object? value, Type[] targetTypes, object? parameter, CultureInfo culture) =>
                throw new NotSupportedException();
        }
    }
}
