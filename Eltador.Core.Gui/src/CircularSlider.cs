using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Eltador.Core.Gui;

/// <summary>
/// Controls the sliding range mode for the slider
/// </summary>
public enum CircularSliderStartOrientation
{
    /// <summary>
    /// Populate a vertical slider range from 0 to 359.9 degree going in a clock wise direction from the top
    /// Example:CircularSlider with 10 degree => circle slides to 10 degree
    /// </summary>
    North,

    /// <summary>
    /// Populate a horizontal slider range from 0 to 359.9 degree going in a clock wise direction from the right
    /// Example: CircularSlider with 10 degree => circle slides to 100 degree
    /// </summary>
    East,

    /// <summary>
    /// Populate a vertical slider range from 0 to 359.9 degree going in a clock wise direction from the bottom.
    /// Example : CircularSlider with 10 degree => circle slides to 190 degree
    /// </summary>
    South,

    /// <summary>
    /// Populate a horizontal slider range from 0 to 359.9 degree going in a clock wise direction from the left
    /// Example: CircularSlider with 10 degree => circle slides to 280 degree
    /// </summary>
    West
}

/// <summary>
/// A circular slider without ticks.
/// </summary>
[TemplatePart(Name = TrackContainerName, Type = typeof(Canvas))]
public class CircularSlider : Control
{
    /// <summary>
    /// Identifies the <see cref="Value"/> dependency property.
    /// </summary>
    public static readonly DependencyProperty ValueProperty =
        DependencyProperty.Register(
            nameof(Value),
            typeof(double),
            typeof(CircularSlider),
            new FrameworkPropertyMetadata(
                0.0,
                FrameworkPropertyMetadataOptions.AffectsRender | FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                OnValueChanged));

    /// <summary>
    /// Identifies the <see cref="ThumbRotationProperty"/> dependency property.
    /// </summary>
    public static readonly DependencyPropertyKey ThumbRotationPropertyKey =
        DependencyProperty.RegisterReadOnly(
            nameof(ThumbRotation),
            typeof(double),
            typeof(CircularSlider),
            new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsRender));
        /// <inheritdoc cref="ThumbRotationPropertyKey"/>
    public static readonly DependencyProperty ThumbRotationProperty = ThumbRotationPropertyKey.DependencyProperty;

    /// <summary>
    /// Identifies the <see cref="Orientation"/> dependency property.
    /// </summary>
    public static readonly DependencyProperty ArcTypeProperty =
        DependencyProperty.Register(
            nameof(Orientation),
            typeof(CircularSliderStartOrientation),
            typeof(CircularSlider),
            new FrameworkPropertyMetadata(CircularSliderStartOrientation.North, FrameworkPropertyMetadataOptions.AffectsRender,
                (d, e) => ((CircularSlider)d).ThumbRotation = ((CircularSlider)d).Value + GetAngleOffset((CircularSliderStartOrientation)e.NewValue)));

    /// <summary>
    /// Identifies the <see cref="CenterIcon"/> dependency property.
    /// </summary>
    public static readonly DependencyProperty CenterIconProperty =
        DependencyProperty.Register(
            nameof(CenterIcon),
            typeof(Icon),
            typeof(CircularSlider),
            new FrameworkPropertyMetadata());

    private const string TrackContainerName = "PART_TrackContainer";

    private Canvas? _trackContainer;

    /// <summary>
    /// Gets or sets the value between 0 and 359.9
    /// </summary>
    public double Value
    {
        get => (double)GetValue(ValueProperty);
        set => SetValue(ValueProperty, value);
    }

    private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var circularSlider = (CircularSlider)d;
        // The C# remainder keeps the sign of the dividend: 370 gives 10, but -30 stays -30 and 720
        // gives 0.
        double value = ((double)e.NewValue) % 360.0;
        // Writing back from inside the change callback calls it again with the wrapped value; the
        // second pass is a no-op once the value is inside the range.
        circularSlider.SetCurrentValue(ValueProperty, value);
        // The rotation adds the orientation offset, so with East a Value of 10 rotates the thumb
        // to 100.
        circularSlider.ThumbRotation = value + GetAngleOffset(circularSlider.Orientation);
    }

    /// <summary>
    /// gets the grab point angle based on the Value
    /// </summary>
    public double ThumbRotation
    {
        get => (double)GetValue(ThumbRotationProperty);
        private set => SetValue(ThumbRotationPropertyKey, value);
    }

    /// <summary>
    /// Gets or sets the orientation of the slider
    /// </summary>
    public CircularSliderStartOrientation Orientation
    {
        get => (CircularSliderStartOrientation)GetValue(ArcTypeProperty);
        set => SetValue(ArcTypeProperty, value);
    }

    /// <summary>
    /// Gets or sets the icon to display in the middle of the circle.
    /// </summary>
    public Icon? CenterIcon
    {
        get => (Icon?)GetValue(CenterIconProperty);
        set => SetValue(CenterIconProperty, value);
    }

    static CircularSlider()
    {
        DefaultStyleKeyProperty.OverrideMetadata(
            typeof(CircularSlider),
            new FrameworkPropertyMetadata(typeof(CircularSlider)));
    }

    /// <summary>
    /// Custom constructor.
    /// </summary>
    public CircularSlider() => ThumbRotation = GetAngleOffset(Orientation);

    /// <inheritdoc/>
    public override void OnApplyTemplate()
    {
        base.OnApplyTemplate();

        _trackContainer = GetTemplateChild(TrackContainerName) as Canvas;
    }

    /// <inheritdoc/>
    protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
    {
        base.OnPreviewMouseLeftButtonDown(e);

        if (!e.Handled)
        {
            // Capturing the mouse keeps move events arriving after the pointer leaves the control,
            // so dragging continues off the circle.
            CaptureMouse();
            UpdateValue(e);
        }
    }

    /// <inheritdoc/>
    protected override void OnMouseMove(MouseEventArgs e)
    {
        base.OnMouseMove(e);

        if (IsMouseCaptured) {
            UpdateValue(e);
        }
    }

    private void UpdateValue(MouseEventArgs e)
    {
        // compute the vector from the center of section canvas to the mouse click.
        var center = new Vector(_trackContainer!.Width / 2.0, _trackContainer.Height / 2.0);
        var mousePos = (Vector)e.GetPosition(_trackContainer);

        var adjustedPos = Vector.Subtract(mousePos, center);

        // compute the angle that the vector forms
        double angle = CalculateClockwiseAngleOnFullCircle(GetZeroDegreeDirection(Orientation), adjustedPos);

        // update value
        SetCurrentValue(ValueProperty, angle);
    }

    /// <summary>
    /// Calculates the clock wise angle between two vectors, in the range from 0 to 360 degree.
    /// </summary>
    /// <param name="vectorA">The first vector.</param>
    /// <param name="vectorB">The second vector.</param>
    public static double CalculateClockwiseAngleOnFullCircle(Vector vectorA, Vector vectorB)
    {
        double dot = vectorA * vectorB;
        double det = Vector.Determinant(vectorA, vectorB);
        // Atan2 of the determinant and dot product gives the signed angle from A to B; because
        // screen y points down, positive means clockwise.
        double radians = Math.Atan2(det, dot); // between -pi and pi
        double angle = radians / Math.PI * 180.0;

        // Negative angles wrap into 0..360: -90 becomes 270. An exact -180 gives 180 and never
        // reaches 360.
        return Math.Sign(angle) == -1 ? angle + 360 : angle;
    }

    /// <summary>
    /// Unit vectors in screen coordinates, with y growing downward, which is why North is (0, -1).
    /// </summary>
    private static Vector GetZeroDegreeDirection(CircularSliderStartOrientation orientation)
    {
        switch (orientation)
        {
            case CircularSliderStartOrientation.North:
                return new Vector(0, -1);
            case CircularSliderStartOrientation.East:
                return new Vector(1, 0);
            case CircularSliderStartOrientation.South:
                return new Vector(0, 1);
            case CircularSliderStartOrientation.West:
                return new Vector(-1, 0);
            default:
                throw new ArgumentOutOfRangeException(nameof(orientation));
        }
    }

    /// <summary>
    /// Must agree with GetZeroDegreeDirection: each offset is the clockwise angle of that direction
    /// from North.
    /// </summary>
    private static double GetAngleOffset(CircularSliderStartOrientation orientation)
    {
        switch (orientation)
        {
            case CircularSliderStartOrientation.North:
                return 0;
            case CircularSliderStartOrientation.East:
                return 90;
            case CircularSliderStartOrientation.South:
                return 180;
            case CircularSliderStartOrientation.West:
                return 270;
            default:
                throw new ArgumentOutOfRangeException(nameof(orientation));
        }
    }

    /// <inheritdoc/>
    protected override void OnMouseUp(MouseButtonEventArgs e)
    {
        base.OnMouseUp(e);

        // Only a left release ends the drag, matching the left press that started the capture.
        if (!e.Handled && e.ChangedButton == MouseButton.Left) {
            ReleaseMouseCapture();
        }
    }
}
