/*
 * A settings row that drives a slider (NativeSlider) from a bound Setting object and exposes its
 * configuration as dependency properties. When Setting changes and the value type of its
 * ICurrentSingleSetting<T> interface is an enum, SettingChanged rebinds the slider through an enum
 * converter and builds one text label per enum step. When the value-change converter or its
 * parameter changes, ValueChangeBehaviorConverterChanged rebinds Value, Minimum and Maximum
 * through that converter instead. Both callbacks set the slider's Value binding, so whichever runs
 * last decides it. Thumb drags raise bubbling begin and end events, the mouse wheel steps by
 * LargeChange, and a double-click on the thumb resets the setting to its default.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using Eltador.EltadorSettings;
using Eltador.Gui.Input;
using Eltador.Gui.ValueConverter;

namespace Eltador.Gui.Settings
{
    /// <summary>
    /// Interaction logic for SliderSetting.xaml
    /// </summary>
    public partial class SliderSetting : UserControl
    {
        #region Properties

        public static readonly DependencyProperty LabelProperty = DependencyProperty.Register(
            "Label", typeof(string), typeof(SliderSetting), new PropertyMetadata(default(string)));

        public string Label
        {
            get { return (string)GetValue(LabelProperty); }
            set { SetValue(LabelProperty, value); }
        }

        public static readonly DependencyProperty SettingProperty = DependencyProperty.Register(
            "Setting", typeof(object), typeof(SliderSetting), new PropertyMetadata(default(object), SettingChanged));

        public object Setting
        {
            get { return GetValue(SettingProperty); }
            set { SetValue(SettingProperty, value); }
        }

        public static readonly DependencyProperty InCollapsibleProperty = DependencyProperty.Register(
        "InCollapsible", typeof(bool), typeof(SliderSetting), new PropertyMetadata(false));

        public bool InCollapsible
        {
            get { return (bool)GetValue(InCollapsibleProperty); }
            set { SetValue(InCollapsibleProperty, value); }
        }

        /// <summary>
        /// Minimum and Maximum default to 0 and are read when the bindings are built. For enum
        /// settings, Maximum is also the highest integer index that gets a tick label.
        /// </summary>
        public static readonly DependencyProperty MinimumProperty = DependencyProperty.Register(
            "Minimum", typeof(float), typeof(SliderSetting), new PropertyMetadata(default(float)));

        public float Minimum
        {
            get { return (float)GetValue(MinimumProperty); }
            set { SetValue(MinimumProperty, value); }
        }

        public static readonly DependencyProperty MaximumProperty = DependencyProperty.Register(
            "Maximum", typeof(float), typeof(SliderSetting), new PropertyMetadata(default(float)));

        public float Maximum
        {
            get { return (float)GetValue(MaximumProperty); }
            set { SetValue(MaximumProperty, value); }
        }

        public static readonly DependencyProperty StringFormatProperty = DependencyProperty.Register(
            "StringFormat", typeof(string), typeof(SliderSetting), new PropertyMetadata(default(string)));

        public string StringFormat
        {
            get { return (string)GetValue(StringFormatProperty); }
            set { SetValue(StringFormatProperty, value); }
        }

        /// <summary>
        /// Changing either this converter or its parameter rebuilds all three slider bindings. The
        /// same converter and parameter are applied to value, minimum and maximum, so all three
        /// stay on one scale.
        /// </summary>
        public static readonly DependencyProperty ValueChangeBehaviorConverterProperty = DependencyProperty.Register(
            "ValueChangeBehaviorConverter", typeof(IValueConverter), typeof(SliderSetting), new PropertyMetadata(default(IValueConverter), ValueChangeBehaviorConverterChanged));

        public IValueConverter ValueChangeBehaviorConverter
        {
            get { return (IValueConverter)GetValue(ValueChangeBehaviorConverterProperty); }
            set { SetValue(ValueChangeBehaviorConverterProperty, value); }
        }

        public static readonly DependencyProperty ValueChangeBehaviorConverterParameterProperty = DependencyProperty.Register(
            "ValueChangeBehaviorConverterParameter", typeof(object), typeof(SliderSetting), new PropertyMetadata(default(object), ValueChangeBehaviorConverterChanged));

        public object ValueChangeBehaviorConverterParameter
        {
            get { return GetValue(ValueChangeBehaviorConverterParameterProperty); }
            set { SetValue(ValueChangeBehaviorConverterParameterProperty, value); }
        }

        /// <summary>
        /// Registered without metadata, so this property and its parameter default to null.
        /// </summary>
        public static readonly DependencyProperty TextInputConverterProperty = DependencyProperty.Register(
            "TextInputConverter", typeof(IValueConverter), typeof(SliderSetting));

        public IValueConverter TextInputConverter
        {
            get { return (IValueConverter)GetValue(TextInputConverterProperty); }
            set { SetValue(TextInputConverterProperty, value); }
        }

        public static readonly DependencyProperty TextInputConverterParameterProperty = DependencyProperty.Register(
            "TextInputConverterParameter", typeof(object), typeof(SliderSetting));

        public object TextInputConverterParameter
        {
            get { return GetValue(TextInputConverterParameterProperty); }
            set { SetValue(TextInputConverterParameterProperty, value); }
        }

        public static readonly DependencyProperty SecondLineProperty = DependencyProperty.Register(
            "SecondLine", typeof(object), typeof(SliderSetting), new PropertyMetadata(default(object)));

        public object SecondLine
        {
            get { return GetValue(SecondLineProperty); }
            set { SetValue(SecondLineProperty, value); }
        }

        /// <summary>
        /// The defaults are 0.1 and 1.0. The wheel handler reads the native slider's own
        /// LargeChange rather than this property directly.
        /// </summary>
        public static readonly DependencyProperty SmallChangeProperty = DependencyProperty.Register(
            "SmallChange", typeof(double), typeof(SliderSetting), new PropertyMetadata(0.1));

        public double SmallChange
        {
            get { return (double)GetValue(SmallChangeProperty); }
            set { SetValue(SmallChangeProperty, value); }
        }

        public static readonly DependencyProperty LargeChangeProperty = DependencyProperty.Register(
            "LargeChange", typeof(double), typeof(SliderSetting), new PropertyMetadata(1.0));

        public double LargeChange
        {
            get { return (double)GetValue(LargeChangeProperty); }
            set { SetValue(LargeChangeProperty, value); }
        }

        public static readonly DependencyProperty ChangeInProgressProperty = DependencyProperty.Register(
            "ChangeInProgress", typeof(bool), typeof(SliderSetting), new PropertyMetadata(false));

        public bool ChangeInProgress
        {
            get { return (bool)GetValue(ChangeInProgressProperty); }
            set { SetValue(ChangeInProgressProperty, value); }
        }

        /// <summary>
        /// Defaults to true. It is the whole CanExecute condition of OpenNativeSliderPopupCommand,
        /// so setting it to false disables opening the popup.
        /// </summary>
        public static readonly DependencyProperty AllowTextInputProperty = DependencyProperty.Register(
            "AllowTextInput", typeof(bool), typeof(SliderSetting), new PropertyMetadata(true));

        public bool AllowTextInput
        {
            get { return (bool)GetValue(AllowTextInputProperty); }
            set { SetValue(AllowTextInputProperty, value); }
        }

        public delegate void ResetEventHandler(object sender, ResetEventArgs e);

        // Attached event that allows to add a reset handler to every slider.
        public static readonly RoutedEvent SliderResetEvent = EventManager.RegisterRoutedEvent(
            "SliderReset", RoutingStrategy.Bubble, typeof(SliderSetting.ResetEventHandler), typeof(SliderSetting));

        /// <summary>
        /// The as-cast with the null-conditional call means a target that is not a UIElement is
        /// silently ignored rather than throwing.
        /// </summary>
        public static void AddSliderResetHandler(DependencyObject d, RoutedEventHandler handler)
        {
            (d as UIElement)?.AddHandler(SliderResetEvent, handler);
        }

        public static void RemoveSliderResetHandler(DependencyObject d, RoutedEventHandler handler)
        {
            (d as UIElement)?.RemoveHandler(SliderResetEvent, handler);
        }

        // Attached event for the begin change of a value.
        // This event is raised when the user starts to drag the slider.
        public static readonly RoutedEvent BeginChangeValueEvent = EventManager.RegisterRoutedEvent(
            "BeginChangeValue", RoutingStrategy.Bubble, typeof(SliderSetting.ResetEventHandler), typeof(SliderSetting));

        public static void AddBeginChangeValueHandler(DependencyObject d, RoutedEventHandler handler)
        {
            (d as UIElement)?.AddHandler(BeginChangeValueEvent, handler);
        }

        public static void RemoveBeginChangeValueHandler(DependencyObject d, RoutedEventHandler handler)
        {
            (d as UIElement)?.RemoveHandler(BeginChangeValueEvent, handler);
        }

        // Attached event for the end change of a value.
        // This event is raised when the user finishes dragging the slider.
        public static readonly RoutedEvent EndChangeValueEvent = EventManager.RegisterRoutedEvent(
            "EndChangeValue", RoutingStrategy.Bubble, typeof(SliderSetting.ResetEventHandler), typeof(SliderSetting));

        public static void AddEndChangeValueHandler(DependencyObject d, RoutedEventHandler handler)
        {
            (d as UIElement)?.AddHandler(EndChangeValueEvent, handler);
        }

        public static void RemoveEndChangeValueHandler(DependencyObject d, RoutedEventHandler handler)
        {
            (d as UIElement)?.RemoveHandler(EndChangeValueEvent, handler);
        }

        /// <summary>
        /// Both commands are assigned once in the constructor, and these get-only properties never
        /// raise a change notification.
        /// </summary>
        public ICommand OpenNativeSliderPopupCommand { get; }

        public ICommand SetToDefaultCommand { get; }

        #endregion

        #region Constructors

        public SliderSetting()
        {
            // The commands are created before InitializeComponent so they already exist when the
            // XAML loads and anything in it reads them, because the properties cannot notify a
            // later change.
            SetToDefaultCommand = new RelayCommand(SetToDefaultValue, CanSetToDefaultValue);
            OpenNativeSliderPopupCommand = new RelayCommand(OpenNativeSlider, CanOpenNativeSlider);
            InitializeComponent();
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Runs whenever Setting changes and only reconfigures the slider for enum-valued settings.
        /// Other value types keep the bindings set by the XAML or by
        /// ValueChangeBehaviorConverterChanged.
        /// </summary>
        private static void SettingChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs args)
        {
            var settingSlider = (SliderSetting)dependencyObject;
            // The interface is found by its generic name (ICurrentSingleSetting`1) and its single
            // type argument is taken. A null Setting, or a type without that interface, leaves
            // activeValueType null and nothing happens.
            var settingType = args.NewValue?.GetType();
            var settingInterface = settingType?.GetInterface(typeof(ICurrentSingleSetting<>).Name);
            var activeValueType = settingInterface?.GetGenericArguments().Single();
            if (activeValueType != null && activeValueType.IsEnum)
            {
                // With the slider's default tick frequency of 1, snapping keeps the value on whole
                // numbers, which the loop below treats as enum indices.
                settingSlider.NativeSlider.IsSnapToTickEnabled = true;
                settingSlider.NativeSlider.TickPlacement = TickPlacement.BottomRight;

                // The generic converter is built at runtime because the enum type is known only
                // through reflection. The same instance also produces the label text below.
                var settingConverter = (IValueConverter)Activator.CreateInstance(typeof(DefaultEnumConverter<>).MakeGenericType(activeValueType));
                // FindAncestor at level 1 returns the nearest SliderSetting above NativeSlider,
                // which is this control, so the path reads its Setting.ActiveValue through the
                // enum converter.
                var slider2ActiveValue = new Binding("Setting.ActiveValue")
                {
                    Converter = settingConverter,
                    RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor, typeof(SliderSetting), 1),
                };
                BindingOperations.SetBinding(settingSlider.NativeSlider, RangeBase.ValueProperty, slider2ActiveValue);
                // Drops any binding on NativeLabel's Content for enum settings. The text for each
                // value comes from the TicksGrid labels instead.
                BindingOperations.ClearBinding(settingSlider.NativeLabel, ContentProperty);

                // Each index i gets a TextBlock spanning columns 2i and 2i+1. For Maximum 2 the
                // columns become 5px, *, *, *, *, 5px: index 0 is left-aligned in columns 0–1,
                // index 1 is centred in columns 2–3, and index 2 is right-aligned in columns 4–5.
                // A Maximum of 0 takes only the first branch, and a negative Maximum adds nothing.
                var ticksGrid = settingSlider.TicksGrid;
                // Maximum is read at this moment and truncated toward zero; for example, 3.7
                // yields indices 0 to 3. It therefore has to be set before Setting for the labels
                // to match the range.
                var maximum = (int)settingSlider.Maximum;
                for (var i = 0; i <= maximum; i++)
                {
                    // Enum.ToObject maps the integer to the enum value with that underlying
                    // number, whether or not a named member exists for it.
                    var activeValue = Enum.ToObject(activeValueType, i);
                    // The converter must return a string here. Any other non-null result makes the
                    // cast throw InvalidCastException.
                    var text = (string)settingConverter.Convert(activeValue, typeof(object), null, CultureInfo.InvariantCulture);
                    var textBlock = new TextBlock() { Text = text };
                    Grid.SetColumnSpan(textBlock, 2);
                    Grid.SetColumn(textBlock, i * 2);
                    if (i == 0)
                    {
                        ticksGrid.ColumnDefinitions.Add(new ColumnDefinition()
                        {
                            Width = new GridLength(5, GridUnitType.Pixel),
                        });
                        ticksGrid.ColumnDefinitions.Add(new ColumnDefinition()
                        {
                            Width = new GridLength(1, GridUnitType.Star)
                        });
                        textBlock.TextAlignment = TextAlignment.Left;
                    }
                    else if (i == maximum)
                    {
                        ticksGrid.ColumnDefinitions.Add(new ColumnDefinition()
                        {
                            Width = new GridLength(1, GridUnitType.Star)
                        });
                        ticksGrid.ColumnDefinitions.Add(new ColumnDefinition()
                        {
                            Width = new GridLength(5, GridUnitType.Pixel),
                        });
                        textBlock.TextAlignment = TextAlignment.Right;
                    }
                    else
                    {
                        ticksGrid.ColumnDefinitions.Add(new ColumnDefinition()
                        {
                            Width = new GridLength(1, GridUnitType.Star)
                        });
                        ticksGrid.ColumnDefinitions.Add(new ColumnDefinition()
                        {
                            Width = new GridLength(1, GridUnitType.Star)
                        });
                        textBlock.TextAlignment = TextAlignment.Center;
                    }
                    ticksGrid.Children.Add(textBlock);
                }
            }
        }

        /// <summary>
        /// Runs when either the converter or its parameter changes. It replaces the slider's Value,
        /// Minimum and Maximum bindings, including an enum binding made earlier by SettingChanged.
        /// </summary>
        private static void ValueChangeBehaviorConverterChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs args)
        {
            var settingSlider = (SliderSetting)dependencyObject;
            // All three bindings locate their source by this control's Name, so they resolve only
            // if that name is found in the name scope. Value uses the default mode, which is
            // two-way for RangeBase.Value, while Minimum and Maximum flow one way into the slider.
            var activeValueBinding = new Binding("Setting.ActiveValue") { ElementName = settingSlider.Name };
            var minimumBinding = new Binding(RangeBase.MinimumProperty.Name) { ElementName = settingSlider.Name, Mode = BindingMode.OneWay };
            var maximumBinding = new Binding(RangeBase.MaximumProperty.Name) { ElementName = settingSlider.Name, Mode = BindingMode.OneWay };
            // With a null converter the bindings are still rebuilt, just without conversion, so
            // clearing the converter restores a one-to-one mapping.
            if (settingSlider.ValueChangeBehaviorConverter != null)
            {
                foreach (var binding in new[] { activeValueBinding, minimumBinding, maximumBinding })
                {
                    binding.Converter = settingSlider.ValueChangeBehaviorConverter;
                    binding.ConverterParameter = settingSlider.ValueChangeBehaviorConverterParameter;
                }
            }
            BindingOperations.SetBinding(settingSlider.NativeSlider, RangeBase.ValueProperty, activeValueBinding);
            BindingOperations.SetBinding(settingSlider.NativeSlider, RangeBase.MinimumProperty, minimumBinding);
            BindingOperations.SetBinding(settingSlider.NativeSlider, RangeBase.MaximumProperty, maximumBinding);
        }

        /// <summary>
        /// One wheel notch reports a Delta of 120, so the value moves by LargeChange per notch and
        /// is clamped to the range. For example, LargeChange 1, Value 4.5, Maximum 5 and Delta 120
        /// give 5.5, which is clamped to 5; a Delta of -240 moves down two steps. The limit checks
        /// skip the update when the value already sits at an end.
        /// </summary>
        private void NativeSlider_OnMouseWheel(object sender, MouseWheelEventArgs e)
        {
            var actualSlider = NativeSlider;
            if (e.Delta > 0 && actualSlider.Value < actualSlider.Maximum)
            {
                actualSlider.Value = Math.Min(actualSlider.Maximum, actualSlider.Value + ((actualSlider.LargeChange * e.Delta) / 120.0));
            }

            if (e.Delta < 0 && actualSlider.Value > actualSlider.Minimum)
            {
                actualSlider.Value = Math.Max(actualSlider.Minimum, actualSlider.Value + ((actualSlider.LargeChange * e.Delta) / 120.0));
            }
            // The event is marked handled even when the value did not change, so ordinary handlers
            // further up the tree, such as a scrolling container, do not also react to the wheel
            // over the slider.
            e.Handled = true;
        }

        /// <summary>
        /// BeginChangeValue and EndChangeValue come only from thumb drags. Wheel steps and resets
        /// made by this class do not raise them.
        /// </summary>
        private void NativeSlider_OnDragStarted(object sender, DragStartedEventArgs e)
        {
            this.RaiseEvent(new ResetEventArgs(BeginChangeValueEvent, this));
        }

        private void NativeSlider_OnDragCompleted(object sender, DragCompletedEventArgs e)
        {
            this.RaiseEvent(new ResetEventArgs(EndChangeValueEvent, this));
        }

        /// <summary>
        /// Adds the double-click reset gesture to the slider's Thumb once the slider has loaded. If
        /// TryFindChild finds no Thumb, the gesture is simply not available.
        /// </summary>
        private void NativeSlider_OnLoaded(object sender, RoutedEventArgs e)
        {
            if (this.NativeSlider.TryFindChild<Thumb>(out var thumb))
            {
                thumb.InputBindings.Add(new InputBinding(SetToDefaultCommand, new MouseGesture(MouseAction.LeftDoubleClick)));
            }
        }

        private bool CanOpenNativeSlider(object parameter)
        {
            return AllowTextInput;
        }

        private void OpenNativeSlider(object parameter)
        {
            NativeSlider.IsPopupOpen = true;
        }
        
        /// <summary>
        /// Returns false when Setting is null or not an ICurrentSingleSetting, which disables both
        /// the reset command and the thumb double-click.
        /// </summary>
        private bool CanSetToDefaultValue(object parameter)
        {
            return (this.Setting as ICurrentSingleSetting)?.CanSetToDefault ?? false;
        }

        /// <summary>
        /// Casts without a check and so depends on the CanExecute guard. Called directly with a
        /// null or unsuitable Setting, it throws.
        /// </summary>
        private void SetToDefaultValue(object parameter)
        {
            ((ICurrentSingleSetting)this.Setting).SetToDefault();
        }

        #endregion
    }
}
