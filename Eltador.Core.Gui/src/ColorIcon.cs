using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Markup;
using System.Windows.Media;

namespace Eltador.Core.Gui;

/// <summary>
/// An icon that can easily be colorized without having to define an entire template.
/// It can do so by defining fill and stroke as brushes, the shape they should be applied to
/// and an underlying control bounds rectangle for scaling.
/// </summary>
public class ColorIcon : Image
{
    /// <summary>
    /// Identifies the <see cref="FillGeometry"/> dependency property.
    /// </summary>
    public static readonly DependencyProperty FillGeometryProperty =
        DependencyProperty.Register(
            nameof(FillGeometry),
            typeof(Geometry),
            typeof(ColorIcon),
            new PropertyMetadata(default(Geometry)));

    /// <summary>
    /// Identifies the <see cref="StrokeGeometry"/> dependency property.
    /// </summary>
    public static readonly DependencyProperty StrokeGeometryProperty =
        DependencyProperty.Register(
            nameof(StrokeGeometry),
            typeof(Geometry),
            typeof(ColorIcon),
            new PropertyMetadata(default(Geometry)));

    /// <summary>
    /// Identifies the <see cref="IconSize"/> dependency property.
    /// </summary>
    public static readonly DependencyProperty IconSizeProperty = Icon.IconSizeProperty.AddOwner(typeof(ColorIcon));

    /// <summary>
    /// Identifies the <see cref="FillBrush"/> dependency property.
    /// </summary>
    public static readonly DependencyProperty FillBrushProperty =
        DependencyProperty.Register(
            nameof(FillBrush),
            typeof(Brush),
            typeof(ColorIcon),
            new PropertyMetadata(null));

    /// <summary>
    /// Identifies the <see cref="StrokeBrush"/> dependency property.
    /// </summary>
    public static readonly DependencyProperty StrokeBrushProperty =
        DependencyProperty.Register(
            nameof(StrokeBrush),
            typeof(Brush),
            typeof(ColorIcon),
            new PropertyMetadata(Brushes.Black));

    /// <summary>
    /// Gets or sets the fill geometry.
    /// </summary>
    public Geometry FillGeometry {
        get => (Geometry)GetValue(FillGeometryProperty);
        set => SetValue(FillGeometryProperty, value);
    }

    /// <summary>
    /// Gets or sets the stroke geometry.
    /// </summary>
    public Geometry StrokeGeometry {
        get => (Geometry)GetValue(StrokeGeometryProperty);
        set => SetValue(StrokeGeometryProperty, value);
    }

    /// <summary>
    /// Gets or sets the size of the underlying control.
    /// </summary>
    public Size IconSize {
        get => (Size)GetValue(IconSizeProperty);
        set => SetValue(IconSizeProperty, value);
    }

    /// <summary>
    /// Gets or sets the fill brush.
    /// </summary>
    public Brush FillBrush {
        get => (Brush)GetValue(FillBrushProperty);
        set => SetValue(FillBrushProperty, value);
    }

    /// <summary>
    /// Gets or sets the stroke brush.
    /// </summary>
    public Brush StrokeBrush {
        get => (Brush)GetValue(StrokeBrushProperty);
        set => SetValue(StrokeBrushProperty, value);
    }

    static ColorIcon()
    {
        // Coerce the 'Source' property so that people do not tamper with it
        SourceProperty.OverrideMetadata(
            typeof(ColorIcon),
            new FrameworkPropertyMetadata(
                null,
                CoerceImageSource));
    }

    private static object? CoerceImageSource(DependencyObject d, object? baseValue)
    {
        // The check reads the current value, not the new one, so the first assignment in the
        // constructor passes and every later one throws, including null.
        if (d.GetValue(SourceProperty) != null) {
            throw new InvalidOperationException("Use the FillGeometry/StrokeGeometry properties instead.");
        }

        return baseValue;
    }

    /// <summary>
    /// Custom constructor.
    /// </summary>
    public ColorIcon()
    {
        var fillDrawing = new GeometryDrawing();

        // Bindings use this as their source, so changing a brush or geometry property redraws
        // without rebuilding the drawing.
        BindingOperations.SetBinding(
            fillDrawing,
            GeometryDrawing.BrushProperty,
            new Binding { Source = this, Path = new PropertyPath(FillBrushProperty) });

        BindingOperations.SetBinding(
            fillDrawing,
            GeometryDrawing.GeometryProperty,
            new Binding { Source = this, Path = new PropertyPath(FillGeometryProperty) });

        var strokeDrawing = new GeometryDrawing();

        BindingOperations.SetBinding(
            strokeDrawing,
            GeometryDrawing.BrushProperty,
            new Binding { Source = this, Path = new PropertyPath(StrokeBrushProperty) });

        BindingOperations.SetBinding(
            strokeDrawing,
            GeometryDrawing.GeometryProperty,
            new Binding { Source = this, Path = new PropertyPath(StrokeGeometryProperty) });

        // The transparent rectangle of IconSize sets the drawing's bounds, so icons whose geometry
        // is smaller than that size still scale the same and keep their placement.
        var controlSizeGeometry = new RectangleGeometry();

        BindingOperations.SetBinding(
            controlSizeGeometry,
            RectangleGeometry.RectProperty,
            new Binding
            {
                Source = this,
                Path = new PropertyPath(IconSizeProperty),
                Converter = Icon.SizeToRectConverter.Instance
            });

        // Order sets the stacking: fill below, stroke above it, and the invisible bounds rectangle
        // last.
        var group = new DrawingGroup();
        group.Children.Add(fillDrawing);
        group.Children.Add(strokeDrawing);

        group.Children.Add(
            new GeometryDrawing
            {
                Brush = Brushes.Transparent,
                Geometry = controlSizeGeometry
            });

        // This is the one Source assignment the coercion allows, because Source is still null at
        // this point.
        Source = new DrawingImage(group);
    }
}

/// <summary>
/// A markup extension to easily implement a color icon with a button
/// </summary>
public class ColorIconExtension : MarkupExtension
{
    /// <summary>
    /// Gets or sets the resource key of the style resource to be instantiated.
    /// </summary>
    [ConstructorArgument("resourceKey")]
    public object ResourceKey { get; set; }

    /// <summary>
    /// Initializes a new instance of the <see cref="ColorIconExtension"/> class with an underlying
    /// resource key.
    /// </summary>
    /// <param name="resourceKey">The resource key.</param>
    public ColorIconExtension(object resourceKey)
    {
        ResourceKey = resourceKey;
    }

    /// <inheritdoc/>
    public override object ProvideValue(IServiceProvider serviceProvider)
    {
        // The resource is cast straight to Style; a resource of any other type throws here.
        var style = (Style?)new StaticResourceExtension(ResourceKey).ProvideValue(serviceProvider);

        // Each use of the extension creates its own ColorIcon, so no element is shared between
        // parents.
        return new ColorIcon
        {
            Style = style
        };
    }
}
