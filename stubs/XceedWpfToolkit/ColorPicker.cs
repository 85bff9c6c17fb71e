// Stand-in for Xceed.Wpf.Toolkit.ColorPicker (Extended WPF Toolkit, not served on NuGet here): the members the GUI
// calls. A toggle button shows the selected colour and opens a popup of the standard colours; picking one sets
// SelectedColor and closes the popup.
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Media;

namespace Xceed.Wpf.Toolkit
{
    public class ColorPicker : Control
    {
        public static readonly DependencyProperty SelectedColorProperty = DependencyProperty.Register(
            nameof(SelectedColor), typeof(Color?), typeof(ColorPicker),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnSelectedColorChanged));

        public static readonly DependencyProperty IsOpenProperty = DependencyProperty.Register(
            nameof(IsOpen), typeof(bool), typeof(ColorPicker), new UIPropertyMetadata(false, OnIsOpenChanged));

        public static readonly RoutedEvent OpenedEvent = EventManager.RegisterRoutedEvent(
            nameof(Opened), RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ColorPicker));

        public static readonly RoutedEvent ClosedEvent = EventManager.RegisterRoutedEvent(
            nameof(Closed), RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ColorPicker));

        /// <summary>
        /// Raised when the colour popup opens.
        /// </summary>
        public event RoutedEventHandler Opened
        {
            add => AddHandler(OpenedEvent, value);
            remove => RemoveHandler(OpenedEvent, value);
        }

        /// <summary>
        /// Raised when the colour popup closes.
        /// </summary>
        public event RoutedEventHandler Closed
        {
            add => AddHandler(ClosedEvent, value);
            remove => RemoveHandler(ClosedEvent, value);
        }

        private static void OnIsOpenChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var picker = (ColorPicker)d;
            picker.RaiseEvent(new RoutedEventArgs((bool)e.NewValue ? OpenedEvent : ClosedEvent, picker));
        }

        public static readonly RoutedEvent SelectedColorChangedEvent = EventManager.RegisterRoutedEvent(
            nameof(SelectedColorChanged), RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<Color?>), typeof(ColorPicker));

        private readonly Border _swatch = new Border { Width = 16, Height = 16, BorderBrush = Brushes.Gray, BorderThickness = new Thickness(1) };

        public ColorPicker()
        {
            var toggleButton = new ToggleButton { Name = "PART_ColorPickerToggleButton", Content = new Grid { Children = { _swatch } } };
            toggleButton.SetBinding(ToggleButton.IsCheckedProperty, new Binding(nameof(IsOpen)) { Source = this, Mode = BindingMode.TwoWay });

            var colors = new ItemsControl { ItemsSource = StandardColors, ItemsPanel = new ItemsPanelTemplate(new FrameworkElementFactory(typeof(WrapPanel))), Width = 200 };
            colors.ItemTemplate = CreateColorItemTemplate();
            colors.AddHandler(ButtonBase.ClickEvent, new RoutedEventHandler((sender, args) =>
            {
                if (args.OriginalSource is FrameworkElement { DataContext: ColorItem item })
                {
                    SelectedColor = item.Color;
                    IsOpen = false;
                }
            }));
            var popup = new Popup { PlacementTarget = toggleButton, StaysOpen = false, Child = new Border { Background = Brushes.White, BorderBrush = Brushes.Gray, BorderThickness = new Thickness(1), Child = colors } };
            popup.SetBinding(Popup.IsOpenProperty, new Binding(nameof(IsOpen)) { Source = this, Mode = BindingMode.TwoWay });

            var root = new Grid();
            root.Children.Add(toggleButton);
            root.Children.Add(popup);
            AddVisualChild(root);
            AddLogicalChild(root);
            _root = root;
        }

        private readonly Grid _root;

        public Color? SelectedColor
        {
            get => (Color?)GetValue(SelectedColorProperty);
            set => SetValue(SelectedColorProperty, value);
        }

        public bool IsOpen
        {
            get => (bool)GetValue(IsOpenProperty);
            set => SetValue(IsOpenProperty, value);
        }

        /// <summary>
        /// The colours offered in the popup.
        /// </summary>
        public ObservableCollection<ColorItem> StandardColors { get; } = CreateStandardColors();

        public event RoutedPropertyChangedEventHandler<Color?> SelectedColorChanged
        {
            add => AddHandler(SelectedColorChangedEvent, value);
            remove => RemoveHandler(SelectedColorChangedEvent, value);
        }

        protected override int VisualChildrenCount => 1;

        protected override Visual GetVisualChild(int index) => _root;

        protected override Size MeasureOverride(Size constraint)
        {
            _root.Measure(constraint);
            return _root.DesiredSize;
        }

        protected override Size ArrangeOverride(Size arrangeBounds)
        {
            _root.Arrange(new Rect(arrangeBounds));
            return arrangeBounds;
        }

        private static void OnSelectedColorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var picker = (ColorPicker)d;
            var color = (Color?)e.NewValue;
            picker._swatch.Background = color.HasValue ? new SolidColorBrush(color.Value) : Brushes.Transparent;
            picker.RaiseEvent(new RoutedPropertyChangedEventArgs<Color?>((Color?)e.OldValue, color, SelectedColorChangedEvent));
        }

        private static DataTemplate CreateColorItemTemplate()
        {
            var button = new FrameworkElementFactory(typeof(Button));
            button.SetValue(WidthProperty, 20.0);
            button.SetValue(HeightProperty, 20.0);
            button.SetValue(MarginProperty, new Thickness(2));
            button.SetBinding(ToolTipProperty, new Binding(nameof(ColorItem.Name)));
            button.SetBinding(BackgroundProperty, new Binding(nameof(ColorItem.Color)) { Converter = new ColorToBrushConverter() });
            return new DataTemplate(typeof(ColorItem)) { VisualTree = button };
        }

        private static ObservableCollection<ColorItem> CreateStandardColors()
        {
            var colors = new ObservableCollection<ColorItem>();
            // This stub fills StandardColors with every property of Colors, whereas the toolkit's
            // StandardColors is a short fixed palette and the full list is its AvailableColors.
            foreach (var property in typeof(Colors).GetProperties())
            {
                colors.Add(new ColorItem((Color)property.GetValue(null), property.Name));
            }
            return colors;
        }

        private sealed class ColorToBrushConverter : IValueConverter
        {
            public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
                => value is Color color ? new SolidColorBrush(color) : Brushes.Transparent;

            public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
                => Binding.DoNothing;
        }
    }
}
