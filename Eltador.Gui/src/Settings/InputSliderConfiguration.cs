/*
 * Defines attached properties that any DependencyObject can carry to hold slider-related settings:
 * minimum and maximum, small and large change, whether to increment fractionally, a display format
 * string, a unit symbol, and an optional value converter with its parameter. Each property has a
 * static Get and Set pair, which lets XAML write them as InputSliderConfiguration.Name attributes
 * and code read them back. The class only stores and returns these values; it applies none of them
 * itself.
 */
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Data;

namespace Eltador.Gui.Settings
{
    public static class InputSliderConfiguration
    {
        #region Dependency Properties
        /// <summary>
        /// Minimum and Maximum both default to 0, so an element that sets neither reads a range of
        /// 0 to 0.
        /// </summary>
        public static readonly DependencyProperty MinimumProperty = DependencyProperty.RegisterAttached(
            "Minimum",
            typeof(double), typeof(InputSliderConfiguration),
            new PropertyMetadata(0d));

        public static readonly DependencyProperty MaximumProperty = DependencyProperty.RegisterAttached("Maximum",
            typeof(double), typeof(InputSliderConfiguration),
            new PropertyMetadata(0d));

        /// <summary>
        /// Defaults to false when not set on the element.
        /// </summary>
        public static readonly DependencyProperty IncrementFractionallyProperty =
            DependencyProperty.RegisterAttached("IncrementFractionally", typeof(bool),
                typeof(InputSliderConfiguration), new PropertyMetadata(false));

        /// <summary>
        /// The default is taken from RangeBase's own SmallChange default (0.1), so an unset value
        /// matches a plain WPF slider.
        /// </summary>
        public static readonly DependencyProperty SmallChangeProperty =
            DependencyProperty.RegisterAttached("SmallChange",
                typeof(double),
                typeof(InputSliderConfiguration), new PropertyMetadata(RangeBase.SmallChangeProperty.DefaultMetadata.DefaultValue));

        /// <summary>
        /// Likewise mirrors RangeBase's LargeChange default (1).
        /// </summary>
        public static readonly DependencyProperty LargeChangeProperty =
            DependencyProperty.RegisterAttached("LargeChange",
                typeof(double),
                typeof(InputSliderConfiguration), new PropertyMetadata(RangeBase.LargeChangeProperty.DefaultMetadata.DefaultValue));

        /// <summary>
        /// "N0" is the standard .NET numeric format with group separators and no decimals. For
        /// example, 1234.5 formats as "1,235" under an English culture.
        /// </summary>
        public static readonly DependencyProperty StringFormatProperty =
            DependencyProperty.RegisterAttached("StringFormat",
                typeof(string),
                typeof(InputSliderConfiguration), new PropertyMetadata("N0"));

        /// <summary>
        /// Defaults to an empty string rather than null, so reading it without setting it gives "".
        /// </summary>
        public static readonly DependencyProperty UnitSymbolProperty =
            DependencyProperty.RegisterAttached("UnitSymbol",
                typeof(string),
                typeof(InputSliderConfiguration), new PropertyMetadata(string.Empty));

        /// <summary>
        /// Null by default; the converter and its parameter are stored separately and returned as
        /// set.
        /// </summary>
        public static readonly DependencyProperty ValueChangeBehaviorConverterProperty =
            DependencyProperty.RegisterAttached("ValueChangeBehaviorConverter", typeof(IValueConverter), typeof(InputSliderConfiguration),
                new PropertyMetadata(null));

        public static readonly DependencyProperty ValueChangeBehaviorConverterParameterProperty =
            DependencyProperty.RegisterAttached("ValueChangeBehaviorConverterParameter", typeof(object), typeof(InputSliderConfiguration),
                new PropertyMetadata(null));
        #endregion

        #region Getter
        /// <summary>
        /// Unboxes directly, which is valid because the value stored for the property is always a
        /// double. Calling this with a null obj throws.
        /// </summary>
        public static double GetMinimum(DependencyObject obj)
        {
            return (double)obj.GetValue(MinimumProperty);
        }

        public static double GetMaximum(DependencyObject obj)
        {
            return (double)obj.GetValue(MaximumProperty);
        }

        public static bool GetIncrementFractionally(DependencyObject obj)
        {
            return (bool)obj.GetValue(IncrementFractionallyProperty);
        }

        public static double GetSmallChange(DependencyObject obj)
        {
            return (double)obj.GetValue(SmallChangeProperty);
        }

        public static double GetLargeChange(DependencyObject obj)
        {
            return (double)obj.GetValue(LargeChangeProperty);
        }

        public static string GetStringFormat(DependencyObject obj)
        {
            return (string)obj.GetValue(StringFormatProperty);
        }

        public static string GetUnitSymbol(DependencyObject obj)
        {
            return (string)obj.GetValue(UnitSymbolProperty);
        }

        public static IValueConverter GetValueChangeBehaviorConverter(DependencyObject obj)
        {
            return (IValueConverter)obj.GetValue(ValueChangeBehaviorConverterProperty);
        }

        public static object GetValueChangeBehaviorConverterParameter(DependencyObject obj)
        {
            // Returned as object without a cast, since the property is registered as object.
            return obj.GetValue(ValueChangeBehaviorConverterParameterProperty);
        }
        #endregion

        #region Setter
        /// <summary>
        /// Setters take the registered type, so a value of the wrong type cannot be passed from
        /// code.
        /// </summary>
        public static void SetMinimum(DependencyObject obj, double value)
        {
            obj.SetValue(MinimumProperty, value);
        }

        public static void SetMaximum(DependencyObject obj, double value)
        {
            obj.SetValue(MaximumProperty, value);
        }

        public static void SetIncrementFractionally(DependencyObject obj, bool value)
        {
            obj.SetValue(IncrementFractionallyProperty, value);
        }

        public static void SetSmallChange(DependencyObject obj, double value)
        {
            obj.SetValue(SmallChangeProperty, value);
        }

        public static void SetLargeChange(DependencyObject obj, double value)
        {
            obj.SetValue(LargeChangeProperty, value);
        }

        public static void SetStringFormat(DependencyObject obj, string value)
        {
            obj.SetValue(StringFormatProperty, value);
        }

        public static void SetUnitSymbol(DependencyObject obj, string value)
        {
            obj.SetValue(UnitSymbolProperty, value);
        }

        public static void SetValueChangeBehaviorConverter(DependencyObject obj, IValueConverter value)
        {
            obj.SetValue(ValueChangeBehaviorConverterProperty, value);
        }

        public static void SetValueChangeBehaviorConverterParameter(DependencyObject obj, object value)
        {
            obj.SetValue(ValueChangeBehaviorConverterParameterProperty, value);
        }
        #endregion
    }
}
