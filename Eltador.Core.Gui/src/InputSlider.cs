/*
 * Combines a slider with a numeric text box in one templated control. The outer control holds
 * Value, Minimum, Maximum, SmallChange and LargeChange, and OnApplyTemplate finds the inner Slider
 * and text-box parts and binds them back to those properties. The inner slider's bindings can pass
 * through a caller-supplied converter, or SmallChange and LargeChange can be read as step counts
 * and turned into step sizes. The text box shows Value through a binding that carries
 * StringFormat. Increase and decrease requests and wheel notches go to the inner slider, typing a
 * number character moves focus to the text box, and a routed command resets Value to DefaultValue.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;

namespace Eltador.Core.Gui
{
    /// <summary>
    /// The template must supply a Slider named PART_Slider, because OnApplyTemplate uses it without
    /// a null check. PART_TextInput may be absent, in which case the text binding and the focus
    /// moves are skipped.
    /// </summary>
    [TemplatePart(Name = SliderPartName, Type = typeof(Slider))]
    [TemplatePart(Name = TextInputPartName, Type = typeof(NumericInputTextBox))]
    public class InputSlider : Slider
    {
        /// <summary>
        /// Sets Value to DefaultValue. It can execute only while DefaultValue holds a value, and
        /// after it runs the text box binding is refreshed.
        /// </summary>
        public static RoutedCommand ApplyDefaultValueCommand { get; } = new RoutedCommand(nameof(ApplyDefaultValueCommand), typeof(InputSlider));

        public static readonly DependencyProperty HeaderProperty = DependencyProperty.Register(nameof(Header), typeof(string), typeof(InputSlider), new FrameworkPropertyMetadata(null));
        /// <summary>
        /// Only the thumb drag handlers added in OnApplyTemplate write through this private key, so
        /// outside code can read IsDragging but not set it.
        /// </summary>
        private static readonly DependencyPropertyKey IsDraggingPropertyKey = DependencyProperty.RegisterReadOnly(nameof(IsDragging), typeof(bool), typeof(InputSlider), new PropertyMetadata(false));
        public static readonly DependencyProperty IsDraggingProperty = IsDraggingPropertyKey.DependencyProperty;
        public static readonly DependencyProperty DefaultValueProperty = DependencyProperty.Register(nameof(DefaultValue), typeof(float?), typeof(InputSlider), new PropertyMetadata(null));
        public static readonly DependencyProperty UnitSymbolProperty = DependencyProperty.Register(nameof(UnitSymbol), typeof(string), typeof(InputSlider), new FrameworkPropertyMetadata(null));
        /// <summary>
        /// Format for the text box. The default N0 shows 1234.6 as 1,235 in an English culture, and
        /// changing the format rebuilds the text binding.
        /// </summary>
        public static readonly DependencyProperty StringFormatProperty = DependencyProperty.Register(nameof(StringFormat), typeof(string), typeof(InputSlider), new FrameworkPropertyMetadata("N0", OnStringFormatChanged));
        /// <summary>
        /// Converter and parameter applied from this control's Value, Minimum and Maximum to the
        /// inner slider. They also apply to SmallChange and LargeChange unless
        /// IncrementFractionally is set. Changing any of these three properties rebuilds all inner
        /// slider bindings.
        /// </summary>
        public static readonly DependencyProperty ValueChangeBehaviorConverterProperty = DependencyProperty.Register(nameof(ValueChangeBehaviorConverter), typeof(IValueConverter), typeof(InputSlider), new FrameworkPropertyMetadata(OnValueChangeBehaviorChanged));
        public static readonly DependencyProperty ValueChangeBehaviorConverterParameterProperty = DependencyProperty.Register(nameof(ValueChangeBehaviorConverterParameter), typeof(object), typeof(InputSlider), new FrameworkPropertyMetadata(OnValueChangeBehaviorChanged));
        /// <summary>
        /// When true, SmallChange and LargeChange are read as the number of steps that span the
        /// range, not as step sizes; see FractionalIncrementConverter.
        /// </summary>
        public static readonly DependencyProperty IncrementFractionallyProperty = DependencyProperty.Register(nameof(IncrementFractionally), typeof(bool), typeof(InputSlider), new FrameworkPropertyMetadata(OnValueChangeBehaviorChanged));

        /// <summary>
        /// Registered as inheriting, so the setting flows down the element tree. It is false by
        /// default, but each InputSlider turns it on for itself in its constructor.
        /// </summary>
        public static readonly DependencyProperty AcceptMouseWheelInputProperty = DependencyProperty.RegisterAttached(
                                                                                                                       nameof(AcceptMouseWheelInput), typeof(bool), typeof(InputSlider), new FrameworkPropertyMetadata(default(bool), FrameworkPropertyMetadataOptions.Inherits));

        public string Header
        {
            get { return (string) GetValue(HeaderProperty); }
            set { SetValue(HeaderProperty, value); }
        }

        public bool IsDragging
        {
            get => (bool) GetValue(IsDraggingProperty);
            private set => SetValue(IsDraggingPropertyKey, value);
        }

        public float? DefaultValue
        {
            get { return (float?) GetValue(DefaultValueProperty); }
            set { SetValue(DefaultValueProperty, value); }
        }

        public string UnitSymbol
        {
            get { return (string) GetValue(UnitSymbolProperty); }
            set { SetValue(UnitSymbolProperty, value); }
        }

        public string StringFormat
        {
            get { return (string) GetValue(StringFormatProperty); }
            set { SetValue(StringFormatProperty, value); }
        }

        public IValueConverter ValueChangeBehaviorConverter
        {
            get => (IValueConverter) GetValue(ValueChangeBehaviorConverterProperty);
            set => SetValue(ValueChangeBehaviorConverterProperty, value);
        }

        public object ValueChangeBehaviorConverterParameter
        {
            get => GetValue(ValueChangeBehaviorConverterParameterProperty);
            set => SetValue(ValueChangeBehaviorConverterParameterProperty, value);
        }

        public bool IncrementFractionally
        {
            get => (bool) GetValue(IncrementFractionallyProperty);
            set => SetValue(IncrementFractionallyProperty, value);
        }

        public static bool GetAcceptMouseWheelInput(DependencyObject obj)
        {
            return (bool) obj.GetValue(AcceptMouseWheelInputProperty);
        }

        public static void SetAcceptMouseWheelInput(DependencyObject obj, bool value)
        {
            obj.SetValue(AcceptMouseWheelInputProperty, value);
        }
        
        public bool AcceptMouseWheelInput
        {
            get => (bool) GetValue(AcceptMouseWheelInputProperty);
            set => SetValue(AcceptMouseWheelInputProperty, value);
        }
        
        public InputSlider()
        {
            // SetCurrentValue leaves the value source unchanged, so a later local value, style
            // setter or binding still replaces this default.
            SetCurrentValue(AcceptMouseWheelInputProperty, true);
        }

        static InputSlider()
        {
            // Makes the theme look up a style keyed to InputSlider instead of the plain Slider
            // style.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(InputSlider), new FrameworkPropertyMetadata(typeof(InputSlider)));
            // With handledEventsToo these handlers still run after an inner element has marked the
            // key or command event handled.
            EventManager.RegisterClassHandler(typeof(InputSlider), UIElement.KeyDownEvent, new RoutedEventHandler(OnKeyDown), handledEventsToo: true);
            EventManager.RegisterClassHandler(typeof(InputSlider), CommandManager.ExecutedEvent, new ExecutedRoutedEventHandler(OnCommandExecuted), handledEventsToo: true);
            // Registered once for the class, so every InputSlider answers ApplyDefaultValueCommand
            // without a binding per instance.
            CommandManager.RegisterClassCommandBinding(typeof(InputSlider), new CommandBinding(ApplyDefaultValueCommand, ApplyDefaultValue_Executed, ApplyDefaultValue_CanExecute));
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            _slider = GetTemplateChild(SliderPartName) as Slider;
            _slider.PreviewMouseWheel += Slider_PreviewMouseWheel;
            _textInput = GetTemplateChild(TextInputPartName) as NumericInputTextBox;

            // Thumb drag events bubble up from the inner slider's thumb, so handling them on this
            // control tracks drags of the inner slider.
            AddHandler(Thumb.DragStartedEvent, new DragStartedEventHandler((sender, _) => { IsDragging = true; }));

            AddHandler(Thumb.DragCompletedEvent, new DragCompletedEventHandler((sender, _) => { IsDragging = false; }));

            // The template parts exist only from this point, so the bindings that the null checks
            // skipped earlier are created here.
            ReapplyStringFormatBinding();
            ReapplyBindings();
        }
        
        private void Slider_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // When wheel input is off, the event is left unhandled and keeps routing to ancestors.
            if (!AcceptMouseWheelInput)
                return;
            // Each wheel event moves the inner slider by one SmallChange whatever the size of the
            // delta, so a delta of 120 and a delta of 240 both give one step. A zero delta changes
            // nothing but is still marked handled.
            if (e.Delta > 0)
                Slider.IncreaseSmall.Execute(null, _slider);
            else if(e.Delta < 0)
                Slider.DecreaseSmall.Execute(null, _slider);
            e.Handled = true;
        }
        
        private void ReapplyStringFormatBinding()
        {
            if (_textInput == null)
                return;
            BindingOperations.ClearBinding(_textInput, ValueProperty);
            // The text follows this control's Value through StringFormat. TextBox.Text binds
            // two-way by default, so edited text is parsed back into Value when the binding
            // updates its source, which by default happens on lost focus.
            var binding = new Binding
            {
                Source = this,
                Path = new PropertyPath(ValueProperty),
                StringFormat = StringFormat
            };
            _textInput.SetBinding(TextBox.TextProperty, binding);
        }

        private static void OnCommandExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            var me = (InputSlider) sender;
            // Runs for every executed routed command that reaches this control, but acts only on
            // ApplyDefaultValueCommand.
            if (me._textInput == null || e.Command != ApplyDefaultValueCommand)
                return;
            // Assumes the text binding set by ReapplyStringFormatBinding exists; with none, textBinding is
            // null.
            var textBinding = me._textInput.GetBindingExpression(TextBox.TextProperty);
            // Re-reads Value into the text and replaces any typed text not yet written back, even
            // when Value raises no change notification.
            textBinding.UpdateTarget();
        }

        private static void OnStringFormatChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs args)
        {
            ((InputSlider) dependencyObject).ReapplyStringFormatBinding();
        }

        private static void OnValueChangeBehaviorChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs args)
        {
            ((InputSlider) dependencyObject).ReapplyBindings();
        }

        private void ReapplyBindings()
        {
            // Before the template is applied there is no inner slider; OnApplyTemplate calls this
            // method again once one exists.
            if (_slider == null)
                return;

            // Value, Minimum and Maximum are each cleared and rebound so that a converter change
            // reaches all three. With no converter the values pass through unchanged.
            foreach (var prop in EffectiveValueProps)
            {
                BindingOperations.ClearBinding(_slider, prop);
                var binding = new Binding
                {
                    Source = this,
                    Path = new PropertyPath(prop)
                };
                if (ValueChangeBehaviorConverter != null)
                {
                    binding.Converter = ValueChangeBehaviorConverter;
                    binding.ConverterParameter = ValueChangeBehaviorConverterParameter;
                }
                _slider.SetBinding(prop, binding);
            }

            // SmallChange and LargeChange go through the local function below, which prefers the
            // fractional conversion over the caller's converter.
            SetBindingForIncrementValue(SmallChangeProperty);
            SetBindingForIncrementValue(LargeChangeProperty);

            void SetBindingForIncrementValue(DependencyProperty targetProperty)
            {
                BindingOperations.ClearBinding(_slider, targetProperty);
                var binding = new Binding
                {
                    Source = this,
                    Path = new PropertyPath(targetProperty)
                };
                // The converter parameter is the inner slider itself, so the step size comes from
                // its own Minimum and Maximum, which may already be converted values.
                if (IncrementFractionally)
                {
                    binding.Converter = FractionalIncrementConverter.Instance;
                    binding.ConverterParameter = _slider;
                }
                else if (ValueChangeBehaviorConverter != null)
                {
                    binding.Converter = ValueChangeBehaviorConverter;
                    binding.ConverterParameter = ValueChangeBehaviorConverterParameter;
                }

                _slider.SetBinding(targetProperty, binding);
            }
        }

        private void FocustOnTextInput()
        {
            _textInput?.Focus();
        }

        /// <summary>
        /// Class handler for key presses anywhere inside the control. A key that types a number
        /// character moves focus to the text box.
        /// </summary>
        private static void OnKeyDown(object sender, RoutedEventArgs e)
        {
            var slider = (InputSlider) sender;
            if (!slider.IsEnabled)
                return;

            var keyEvent = e as KeyEventArgs;
            if (keyEvent != null && IsValidKey(keyEvent.Key))
            {
                slider.FocustOnTextInput();
            }

            // Keys for which no character is found return false and leave focus where it is.
            bool IsValidKey(Key k)
            {
                if (KeyboardKeyHelper.TryGetCharFromKey(k, out var c))
                {
                    // The decimal separator comes from the control's Language: under de-DE it is a
                    // comma, so the same key can qualify in one culture and not in another.
                    var separator = slider.Language.GetEquivalentCulture().NumberFormat.NumberDecimalSeparator;
                    // A minus sign counts only when the range allows negative values.
                    return char.IsDigit(c) || c.ToString() == separator || (slider.Minimum < 0 && c == '-');
                }
                return false;
            }
        }
        /// <summary>
        /// Disables the command, and any element bound to it, while DefaultValue is null.
        /// </summary>
        private static void ApplyDefaultValue_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = ((InputSlider) sender).DefaultValue.HasValue;
        }

        private static void ApplyDefaultValue_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            var me = (InputSlider) sender;
            // Widens the float DefaultValue to the double Value.
            me.Value = me.DefaultValue.Value;
            e.Handled = true;
        }

        /// <summary>
        /// These four overrides replace the base behaviour, which would step this control's own
        /// Value by its own SmallChange or LargeChange. The inner slider's step sizes carry any
        /// fractional or converter mapping, and its two-way Value binding writes the result back
        /// here.
        /// </summary>
        protected override void OnDecreaseLarge()
        {
            Slider.DecreaseLarge.Execute(null, _slider);
        }

        protected override void OnDecreaseSmall()
        {
            Slider.DecreaseSmall.Execute(null, _slider);
        }

        protected override void OnIncreaseLarge()
        {
            Slider.IncreaseLarge.Execute(null, _slider);
        }

        protected override void OnIncreaseSmall()
        {
            Slider.IncreaseSmall.Execute(null, _slider);
        }

        /// <summary>
        /// Turns a step count into a step size. With Minimum 0, Maximum 100 and SmallChange 20, the
        /// inner slider moves by 100 / 20 = 5 per small step.
        /// </summary>
        private class FractionalIncrementConverter : IValueConverter
        {
            public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            {
                var slider = (Slider) parameter;
                var range = slider.Maximum - slider.Minimum;
                var stepCount = (double) value;
                return range / stepCount;
            }

            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            {
                // Conversion goes one way only, and a step size is never mapped back to a count.
                throw new NotSupportedException();
            }

            public static FractionalIncrementConverter Instance { get; } = new FractionalIncrementConverter();
        }

        
        private Slider _slider;
        private NumericInputTextBox _textInput;
        private const string SliderPartName = "PART_Slider";
        private const string TextInputPartName = "PART_TextInput";
        /// <summary>
        /// Range properties that ReapplyBindings rebinds together. SmallChange and LargeChange are
        /// handled separately because they may use the fractional conversion.
        /// </summary>
        private static readonly DependencyProperty[] EffectiveValueProps = {ValueProperty, MinimumProperty, MaximumProperty};
    }
}
