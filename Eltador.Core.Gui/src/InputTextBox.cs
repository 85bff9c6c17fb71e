/*
 * Extends TextBox with a placeholder drawn as a brush and with select-all-on-focus behaviour. When
 * PreviewText or PreviewTextPadding changes, or the box is resized, the placeholder is rebuilt as
 * a VisualBrush. The brush shows an italic, ellipsis-trimmed text block sized to the box's inner
 * width and is exposed through PreviewTextBrush, while HasPreviewText tells whether a placeholder
 * exists. With SelectAllOnClick set, a mouse press on an unfocused box only gives it focus, and
 * the resulting focus change or a double-click then selects all the text.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Eltador.Core.Gui
{
    public class InputTextBox : TextBox
    {
        public static readonly DependencyProperty PreviewTextProperty = DependencyProperty.Register(nameof(PreviewText), typeof(string), typeof(InputTextBox), new FrameworkPropertyMetadata(OnPreviewTextParticleChanged));

        public static string GetPreviewText(DependencyObject obj)
        {
            return (string) obj.GetValue(PreviewTextProperty);
        }

        public static void SetPreviewText(DependencyObject obj, string value)
        {
            obj.SetValue(PreviewTextProperty, value);
        }

        public string PreviewText
        {
            get { return (string) GetValue(PreviewTextProperty); }
            set { SetValue(PreviewTextProperty, value); }
        }


        /// <summary>
        /// Space around the placeholder text inside the brush, 2 units on the left and right by
        /// default.
        /// </summary>
        public static readonly DependencyProperty PreviewTextPaddingProperty = DependencyProperty.Register(nameof(PreviewTextPadding), typeof(Thickness), typeof(InputTextBox), new FrameworkPropertyMetadata(new Thickness(2, 0, 2, 0), OnPreviewTextParticleChanged));

        public static Thickness GetPreviewTextPadding(DependencyObject obj)
        {
            return (Thickness) obj.GetValue(PreviewTextPaddingProperty);
        }

        public static void SetPreviewTextPadding(DependencyObject obj, Thickness value)
        {
            obj.SetValue(PreviewTextPaddingProperty, value);
        }

        public Thickness PreviewTextPadding
        {
            get => (Thickness) GetValue(PreviewTextPaddingProperty);
            set => SetValue(PreviewTextPaddingProperty, value);
        }



        public static readonly DependencyProperty PreviewTextBrushProperty = DependencyProperty.Register(nameof(PreviewTextBrush), typeof(Brush), typeof(InputTextBox), new FrameworkPropertyMetadata());

        /// <summary>
        /// Shared by both property callbacks and the size handler. It ignores its event arguments,
        /// so it can be called with default ones.
        /// </summary>
        private static void OnPreviewTextParticleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var me = (InputTextBox) d;
            if (!String.IsNullOrEmpty(me.PreviewText))
            {
                me.PreviewTextBrush = me.CreateBrushFromText();
                me.HasPreviewText = true;
            }
            else
            {
                // With no placeholder, the brush falls back to the current Background instead of
                // staying null.
                me.PreviewTextBrush = me.Background;
                me.HasPreviewText = false;
            }
        }

        
        public Brush PreviewTextBrush
        {
            get => (Brush) GetValue(PreviewTextBrushProperty);
            set => SetValue(PreviewTextBrushProperty, value);
        }

        public static Brush GetPreviewTextBrush(DependencyObject obj)
        {
            return (Brush) obj.GetValue(PreviewTextBrushProperty);
        }

        public static void SetPreviewTextBrush(DependencyObject obj, Brush value)
        {
            obj.SetValue(PreviewTextBrushProperty, value);
        }



        public static readonly DependencyPropertyKey HasPreviewTextPropertyKey = DependencyProperty.RegisterReadOnly(
                                                                                                                     nameof(HasPreviewText), typeof(bool), typeof(InputTextBox), new FrameworkPropertyMetadata());
        public static readonly DependencyProperty HasPreviewTextProperty = HasPreviewTextPropertyKey.DependencyProperty;

        public bool HasPreviewText
        {
            get => (bool) GetValue(HasPreviewTextProperty);
            private set => SetValue(HasPreviewTextPropertyKey, value);
        }

        public static bool GetHasPreviewText(DependencyObject obj)
        {
            return (bool) obj.GetValue(HasPreviewTextProperty);
        }



        public static readonly DependencyProperty SelectAllOnClickProperty = DependencyProperty.Register(
                                                                                                          nameof(SelectAllOnClick), typeof(bool), typeof(InputTextBox), new PropertyMetadata(false));


        public bool SelectAllOnClick
        {
            get => (bool) GetValue(SelectAllOnClickProperty);
            set => SetValue(SelectAllOnClickProperty, value);
        }

        static InputTextBox()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(InputTextBox), new FrameworkPropertyMetadata(typeof(InputTextBox)));

            // With handledEventsToo these handlers still run when the TextBox's own handling has
            // already marked the events handled.
            EventManager.RegisterClassHandler(typeof(InputTextBox), UIElement.PreviewMouseLeftButtonDownEvent, new MouseButtonEventHandler(SelectivelyIgnoreMouseButton), true);
            EventManager.RegisterClassHandler(typeof(InputTextBox), UIElement.GotKeyboardFocusEvent, new RoutedEventHandler(SelectAllText), true);
            EventManager.RegisterClassHandler(typeof(InputTextBox), Control.MouseDoubleClickEvent, new RoutedEventHandler(SelectAllText), true);
            // A size change rebuilds the placeholder because its width is fixed to the box's width
            // at the moment the brush is made.
            EventManager.RegisterClassHandler(typeof(InputTextBox), SizeChangedEvent, new RoutedEventHandler(UpdatePreviewtextMeasures), true);
        }

        private static void UpdatePreviewtextMeasures(object sender, RoutedEventArgs e)
        {
            OnPreviewTextParticleChanged((InputTextBox) sender, default(DependencyPropertyChangedEventArgs));
        }

        private static void SelectivelyIgnoreMouseButton(object sender, MouseButtonEventArgs e)
        {
            // The press usually starts on an element inside the template, so the walk climbs the
            // visual tree to the nearest InputTextBox and stops there whether or not it acted.
            DependencyObject dependencyObject = e.OriginalSource as UIElement;
            while (dependencyObject != null)
            {
                var me = dependencyObject as InputTextBox;
                if (me != null)
                {
                    // Only the first click into an unfocused box is swallowed. Focusing the box
                    // triggers the select-all, and marking the press handled keeps caret placement
                    // from clearing that selection; later clicks place the caret normally.
                    if (me.SelectAllOnClick && !me.IsKeyboardFocusWithin)
                    {
                        me.Focus();
                        e.Handled = true;
                    }

                    break;
                }

                dependencyObject = VisualTreeHelper.GetParent(dependencyObject);
            }
        }

        private static void SelectAllText(object sender, RoutedEventArgs e)
        {
            var focusArgs = e as KeyboardFocusChangedEventArgs;
            if (focusArgs != null)
            {
                var oldFocus = focusArgs.OldFocus as DependencyObject;
                // Focus that arrives from no element, or from a different focus scope such as
                // another window, does not select; only a move within the same scope does.
                // Double-click arguments are not focus arguments, so they skip this check.
                if (oldFocus == null || FocusManager.GetFocusScope(oldFocus) != FocusManager.GetFocusScope((DependencyObject) e.Source))
                {
                    return;
                }
            }

            // Acts only when the original source is the InputTextBox itself, as it is for the
            // box's own focus event.
            var textBox = e.OriginalSource as InputTextBox;
            if (textBox != null && textBox.SelectAllOnClick)
            {
                textBox.SelectAll();
            }
        }

        public InputTextBox()
        {
        }

        private Brush CreateBrushFromText()
        {
            // Placeholder style: italic, coloured by the theme's secondary highlight foreground
            // through a dynamic resource, auto height, and trimmed with an ellipsis when the text
            // is wider than the box.
            var font = new Style(typeof(TextBlock));
            font.Setters.Add(new Setter(FontStyleProperty, FontStyles.Italic));
            font.Setters.Add(new Setter(ForegroundProperty, new DynamicResourceExtension(new ThemeBrushKey(BrushKeys.InputHighlightSecondaryForeground))));
            font.Setters.Add(new Setter(HeightProperty, double.NaN));
            font.Setters.Add(new Setter(TextBlock.TextTrimmingProperty, TextTrimming.CharacterEllipsis));

            var childElement = new TextBlock {Text = PreviewText, Style = font};
            var textElement = new Border
            {
                Child = childElement,
                Background = Brushes.Transparent,
                Padding = PreviewTextPadding,
                Width = GetAvailableWidth()
            };

            double GetAvailableWidth()
            {
                // Inner width minus borders and margins: an ActualWidth of 120 with 1-unit borders
                // and 4-unit margins on each side gives 120 - 2 - 8 = 110. The result is clamped
                // at zero because a Border cannot take a negative Width.
                return Math.Max(0.0d, (ActualWidth - BorderThickness.Left - BorderThickness.Right) - (Margin.Left + Margin.Right));
            }

            // Pinned to the top left and not stretched, so the text keeps its size instead of
            // scaling to fill the area painted with the brush.
            return new VisualBrush
            {
                Visual = textElement,
                AlignmentX = AlignmentX.Left,
                AlignmentY = AlignmentY.Top,
                Stretch = Stretch.None
            };
        }
    }
}
