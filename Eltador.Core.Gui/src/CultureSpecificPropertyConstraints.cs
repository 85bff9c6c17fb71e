/*
 * Enforces font rules for Japanese and Simplified Chinese UI. Apply stores one process-wide
 * culture. Later, setting RespectConstraints to true on an element binds its FontSize, FontStyle
 * and FontWeight one-way into private attached properties. Each binding update runs that
 * property's coerce callback. For the culture names "ja" or "zh-Hans", the callback writes a
 * corrected value back to the real font property with SetCurrentValue. Apply has to run before the
 * flag is set, because the culture is checked only when the flag turns on.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Eltador.Core.Gui
{
    /// <summary>
    /// Provides an attached property that sets property constraints based on a specified culture.
    /// </summary>
    public static class CultureSpecificPropertyConstraints
    {
        /// <summary>
        /// Gets or sets a value indicating whether constraints for FontSize, 
        /// FontWeight and FontStyle should be respected for the specified object.
        /// </summary>
        public static readonly DependencyProperty RespectConstraintsProperty =
            DependencyProperty.RegisterAttached(
                "RespectConstraints", 
                typeof(bool), 
                typeof(CultureSpecificPropertyConstraints), 
                new FrameworkPropertyMetadata(false, OnRespectConstraintsChanged));

        // Private attached properties to apply the constraints while the original values are kept
        private static readonly DependencyProperty ConstrainedFontSizeProperty =
            DependencyProperty.RegisterAttached(
                "ConstrainedFontSize",
                typeof(double),
                typeof(CultureSpecificPropertyConstraints),
                new PropertyMetadata(StandardFontSize, null, OnFontSizeCoerced));

        /// <summary>
        /// Like the size property, this has only a coerce callback; its value is never read, and it
        /// exists so that each binding update runs the check.
        /// </summary>
        private static readonly DependencyProperty ConstrainedFontStyleProperty =
            DependencyProperty.RegisterAttached(
                "ConstrainedFontStyle",
                typeof(FontStyle),
                typeof(CultureSpecificPropertyConstraints),
                new PropertyMetadata(FontStyles.Normal, null, OnFontStyleCoerced));

        private static readonly DependencyProperty ConstrainedFontWeightProperty =
            DependencyProperty.RegisterAttached(
                "ConstrainedFontWeight",
                typeof(FontWeight),
                typeof(CultureSpecificPropertyConstraints),
                new PropertyMetadata(FontWeights.Normal, null, OnFontWeightCoerced));

        /// <summary>
        /// Set by Apply and shared by every element; while null, no constraint is applied anywhere.
        /// </summary>
        private static CultureInfo _cultureInfo;
        /// <summary>
        /// Minimum font size in device-independent units for the constrained cultures.
        /// </summary>
        private const double StandardFontSize = 14;

        /// <summary>
        /// Applies the given culture to this constraint utility. Needs to be called initially.
        /// </summary>
        /// <param name="cultureInfo">The <see cref="CultureInfo"/> to set constraints for.</param>
        public static void Apply(CultureInfo cultureInfo)
        {
            // A second call throws unless IsInTestingMode is set; a first call with null leaves
            // the field unset, so another call is still accepted.
            if (_cultureInfo != null && !IsInTestingMode)
            {
                throw new InvalidOperationException("Constraints were already applied.");
            }
            _cultureInfo = cultureInfo;
        }

        /// <summary>
        /// Gets the <see cref="RespectConstraintsProperty"/> value for the specified object.
        /// </summary>
        public static bool GetRespectConstraints(DependencyObject obj)
        {
            return (bool)obj.GetValue(RespectConstraintsProperty);
        }

        /// <summary>
        /// Sets the <see cref="RespectConstraintsProperty"/> value for the specified object.
        /// </summary>
        public static void SetRespectConstraints(DependencyObject obj, bool value)
        {
            obj.SetValue(RespectConstraintsProperty, value);
        }

        private static void OnRespectConstraintsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Binds the element's own source property to the target, so every change of the source
            // re-evaluates the target through its coerce callback.
            void BindProperties(FrameworkElement element, DependencyProperty source, DependencyProperty target)
            {
                var binding = new Binding
                {
                    Path = new PropertyPath(source),
                    Mode = BindingMode.OneWay,
                    RelativeSource = new RelativeSource { Mode = RelativeSourceMode.Self }
                };
                element.SetBinding(target, binding);
            }

            if ((bool)e.NewValue)
            {
                // Only exact names match; a specific culture such as "ja-JP" has a different Name
                // and gets no bindings.
                if (_cultureInfo?.Name is "ja" or "zh-Hans")
                {
                    BindProperties(d as FrameworkElement, Control.FontSizeProperty, ConstrainedFontSizeProperty);
                    BindProperties(d as FrameworkElement, Control.FontStyleProperty, ConstrainedFontStyleProperty);
                    BindProperties(d as FrameworkElement, Control.FontWeightProperty, ConstrainedFontWeightProperty);
                }
            }
        }

        /// <summary>
        /// Worked example for "ja": a FontSize of 12 arrives here as 12, below 14, so FontSize is
        /// set to 14; the binding then delivers 14, the check fails and the loop ends.
        /// </summary>
        private static object OnFontSizeCoerced(DependencyObject d, object baseValue)
        {
            var size = (double)baseValue;
            if (_cultureInfo?.Name is "ja" or "zh-Hans")
            {
                if (size < StandardFontSize)
                {
                    // SetCurrentValue changes the effective value but leaves any local value or
                    // binding on FontSize in place.
                    d.SetCurrentValue(Control.FontSizeProperty, StandardFontSize);
                }
            }

            // The private property keeps the unaltered base value; only the real FontSize is
            // changed.
            return baseValue;
        }

        private static object OnFontStyleCoerced(DependencyObject d, object baseValue)
        {
            var style = (FontStyle)baseValue;
            if (_cultureInfo?.Name is "ja" or "zh-Hans")
            {
                // Only Italic is turned to Normal; other styles pass unchanged.
                if (style == FontStyles.Italic)
                {
                    d.SetCurrentValue(Control.FontStyleProperty, FontStyles.Normal);
                }
            }

            return baseValue;
        }

        private static object OnFontWeightCoerced(DependencyObject d, object baseValue)
        {
            var weight = (FontWeight)baseValue;
            if (_cultureInfo?.Name is "ja" or "zh-Hans")
            {
                // FontWeight compares by numeric weight, so Thin, ExtraLight and Light (300 and
                // below) become Normal (400).
                if (weight <= FontWeights.Light)
                {
                    d.SetCurrentValue(Control.FontWeightProperty, FontWeights.Normal);
                }
            }

            return baseValue;
        }

        /// <summary>
        /// When true, Apply can be called repeatedly, for example to switch cultures between tests.
        /// </summary>
        internal static bool IsInTestingMode = false;
    }
}
