/*
 * Defines a color setting control that exposes Label, Setting, IsMixed and IsOpen as dependency
 * properties. IsOpen reuses the Xceed toolkit picker's own property, and each change to it raises
 * a bubbling Opened or Closed routed event from this control. When the Loaded handler receives an
 * Xceed ColorPicker as sender, it removes partly transparent colors from the standard palette. It
 * then adds, at most once per instance, a Border styled from this control's resources into the
 * picker's toggle button grid, with this control as its data context.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Xceed.Wpf.Toolkit;
using Border = System.Windows.Controls.Border;

namespace Eltador.Gui.Settings
{
    public partial class ColorPicker
    {
        /// <summary>
        /// Template part name looked up in the Xceed picker's visual tree to find the toggle button
        /// that receives the indicator.
        /// </summary>
        private const string PART_ColorPickerToggleButton = "PART_ColorPickerToggleButton";

        /// <summary>
        /// Key into this control's Resources for the indicator Border's style.
        /// </summary>
        private const string ResourceKey_ColorPickerMixedStateBorderStyle =
            "ColorPickerMixedStateBorderStyle";

        #region Fields

        public static readonly DependencyProperty LabelProperty = DependencyProperty.Register("Label",
            typeof(string), typeof(ColorPicker), new PropertyMetadata(null));

        public static readonly DependencyProperty SettingProperty = DependencyProperty.Register("Setting",
            typeof(object), typeof(ColorPicker), new PropertyMetadata(null));

        public static readonly DependencyProperty IsMixedProperty = DependencyProperty.Register("IsMixed",
            typeof(bool),
            typeof(ColorPicker), new PropertyMetadata(false));

        /// <summary>
        /// AddOwner shares the Xceed picker's IsOpen property instead of registering a new one, and
        /// attaches OnIsOpenChanged so open and close changes on this control become routed events.
        /// </summary>
        public static readonly DependencyProperty IsOpenProperty =
            global::Xceed.Wpf.Toolkit.ColorPicker.IsOpenProperty.AddOwner(typeof(ColorPicker),
                new UIPropertyMetadata(OnIsOpenChanged));

        /// <summary>
        /// Opened and Closed both bubble, so ancestors can handle them without subscribing on this
        /// control directly.
        /// </summary>
        public static readonly RoutedEvent OpenedEvent = EventManager.RegisterRoutedEvent(
            "Opened", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ColorPicker));

        public static readonly RoutedEvent ClosedEvent = EventManager.RegisterRoutedEvent(
            "Closed", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ColorPicker));

        #endregion

        #region Constructors

        public ColorPicker()
        {
            InitializeComponent();
        }

        #endregion

        #region Properties

        public string Label
        {
            get => (string)GetValue(LabelProperty);
            set => SetValue(LabelProperty, value);
        }

        public object Setting
        {
            get => GetValue(SettingProperty);
            set => SetValue(SettingProperty, value);
        }

        public bool IsMixed
        {
            get => (bool)GetValue(IsMixedProperty);
            set => SetValue(IsMixedProperty, value);
        }

        public bool IsOpen
        {
            get => (bool)GetValue(IsOpenProperty);
            set => SetValue(IsOpenProperty, value);
        }

        #endregion

        #region Methods

        /// <summary>
        /// Chooses the event from the new value: true raises Opened and false raises Closed, with
        /// this control as the source. It runs only when the value actually changes.
        /// </summary>
        private static void OnIsOpenChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ColorPicker)d).RaiseEvent(new RoutedEventArgs((bool)e.NewValue ? OpenedEvent : ClosedEvent, d));
        }

        #endregion

        #region Events

        public event RoutedEventHandler Opened
        {
            add => AddHandler(OpenedEvent, value);
            remove => RemoveHandler(OpenedEvent, value);
        }

        public event RoutedEventHandler Closed
        {
            add => AddHandler(ClosedEvent, value);
            remove => RemoveHandler(ClosedEvent, value);
        }

        #endregion

        /// <summary>
        /// Kept per instance so the indicator is created only once, even if Loaded fires again.
        /// </summary>
        private Border _mixedColorIndicator;

        /// <summary>
        /// Does nothing unless the sender is the Xceed ColorPicker itself.
        /// </summary>
        private void ColorPicker_OnLoaded(object sender, RoutedEventArgs e)
        {
            if (sender is global::Xceed.Wpf.Toolkit.ColorPicker colorPicker)
            {
                // Remove transparent colors from standard color list
                foreach (var colorItem in colorPicker.StandardColors.Where(x => x.Color?.A < 255).ToArray())
                {
                    // The matching items were copied with ToArray first, because removing from the
                    // collection while enumerating the query would throw. An item whose Color is
                    // null gives a null comparison, which is false, so it is kept.
                    colorPicker.StandardColors.Remove(colorItem);
                }

                // Add Border to control template used to mark mixed states
                var toggleButton = colorPicker.FindVisualChildByName<ToggleButton>(PART_ColorPickerToggleButton);
                // Guards against adding a second Border when the control is loaded again.
                if (_mixedColorIndicator == null)
                {
                    // If the toggle button is missing or its content is not a Grid, nothing is
                    // added and the field stays null, so a later Loaded retries.
                    if (toggleButton?.Content is Grid contentGrid)
                    {
                        // DataContext is set to this control so bindings inside the style resolve
                        // against its properties rather than the picker's.
                        _mixedColorIndicator = new Border()
                        {
                            Style = (Style)Resources[ResourceKey_ColorPickerMixedStateBorderStyle],
                            DataContext = this
                        };
                        contentGrid.Children.Add(_mixedColorIndicator);
                    }
                }
            }
        }
    }
}
