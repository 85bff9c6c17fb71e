/*
 * A TextBox with a UnitSymbol for its template, select-all behaviour and an overflow flag. Class
 * handlers registered with handledEventsToo make a click on an unfocused box focus it without
 * moving the caret, and select all the text on double-click and on keyboard focus that comes from
 * within the same focus scope. Once the template supplies PART_ContentHost, the box compares the
 * host's extent width with its actual width after loading, resizing and text changes to set
 * ShowOverflowIndicator. It also resets the caret to the start when focus is lost.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace Eltador.Core.Gui
{
    public class NumericInputTextBox : TextBox
    {
        public static readonly DependencyProperty UnitSymbolProperty =
            DependencyProperty.Register("UnitSymbol", typeof(string), typeof(NumericInputTextBox), new FrameworkPropertyMetadata());

        public static readonly DependencyProperty ShowOverflowIndicatorProperty = DependencyProperty.Register(
            "ShowOverflowIndicator", typeof(bool), typeof(NumericInputTextBox), new FrameworkPropertyMetadata());

        /// <summary>
        /// The template's PART_ContentHost; when the template has none, no overflow tracking or
        /// focus-loss handling is set up.
        /// </summary>
        private ScrollViewer _contentHost;

        public string UnitSymbol
        {
            get { return (string)GetValue(UnitSymbolProperty); }
            set { SetValue(UnitSymbolProperty, value); }
        }

        public bool ShowOverflowIndicator
        {
            get { return (bool)GetValue(ShowOverflowIndicatorProperty); }
            set { SetValue(ShowOverflowIndicatorProperty, value); }
        }

        static NumericInputTextBox()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(NumericInputTextBox), new FrameworkPropertyMetadata(typeof(NumericInputTextBox)));
            // The trailing true makes these handlers run even after the base TextBox has already
            // marked the event handled.
            EventManager.RegisterClassHandler(typeof(NumericInputTextBox), PreviewMouseLeftButtonDownEvent, new MouseButtonEventHandler(SelectivelyIgnoreMouseButton), true);
            EventManager.RegisterClassHandler(typeof(NumericInputTextBox), GotKeyboardFocusEvent, new RoutedEventHandler(SelectAllText), true);
            EventManager.RegisterClassHandler(typeof(NumericInputTextBox), MouseDoubleClickEvent, new RoutedEventHandler(SelectAllText), true);
        }

        /// <summary>
        /// Climbs from the clicked element because the original source is usually an inner part of
        /// the template. If the box already has keyboard focus the click goes through normally.
        /// Otherwise the box is focused and the click is marked handled, so placing the caret does
        /// not replace the selection made on focus. An original source that is not a UIElement
        /// skips the loop.
        /// </summary>
        private static void SelectivelyIgnoreMouseButton(object sender, MouseButtonEventArgs e)
        {
            //Walk up the Visual Tree
            DependencyObject target = e.OriginalSource as UIElement;
            while (target != null)
            {
                //When we have found it, check if it has focus
                NumericInputTextBox numericTextBox = target as NumericInputTextBox;
                if (numericTextBox != null)
                {
                    if (numericTextBox.IsKeyboardFocusWithin)
                    {
                        //If the TextBox itself has focus do nothing
                        break;
                    }
                    else
                    {
                        numericTextBox.Focus();
                        e.Handled = true;
                        break;
                    }
                }
                //Find the next element going up the Visual Tree
                target = VisualTreeHelper.GetParent(target);
            }
        }

        /// <summary>
        /// For focus changes, the text is selected only when focus came from an element in the same
        /// focus scope; a null OldFocus or a different scope returns early. Double-click arguments
        /// are not KeyboardFocusChangedEventArgs, so they skip this check.
        /// </summary>
        private static void SelectAllText(object sender, RoutedEventArgs e)
        {
            KeyboardFocusChangedEventArgs keyboardFocusEventArgs = e as KeyboardFocusChangedEventArgs;
            if (keyboardFocusEventArgs != null)
            {
                DependencyObject focusSource = keyboardFocusEventArgs.OldFocus as DependencyObject;
                if (focusSource == null || FocusManager.GetFocusScope(focusSource) != FocusManager.GetFocusScope((NumericInputTextBox)e.Source))
                {
                    return;
                }
            }
            // Nothing is selected unless the original source is itself a NumericInputTextBox.
            NumericInputTextBox textBox = e.OriginalSource as NumericInputTextBox;
            if (textBox != null)
            {
                textBox.SelectAll();
            }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            _contentHost = (ScrollViewer)Template.FindName("PART_ContentHost", this);
            if (_contentHost != null)
            {
                Loaded += (s, e) => EvaluateTextOverflow();
                // Deferred to Loaded priority so the content host has finished layout before its
                // extent is read; measuring at once in these handlers could read the width from
                // before the change.
                SizeChanged += (s, e) => Dispatcher.InvokeAsync(EvaluateTextOverflow, DispatcherPriority.Loaded);
                TextChanged += (s, e) => Dispatcher.InvokeAsync(EvaluateTextOverflow, DispatcherPriority.Loaded);
                LostFocus += NumericInputTextBox_LostFocus;
                LostKeyboardFocus += NumericInputTextBox_LostFocus;
            }
        }

        private void NumericInputTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            // Runs on loss of both logical and keyboard focus and puts the caret back at the start
            // of the text.
            CaretIndex = 0;
        }

        private void EvaluateTextOverflow()
        {
            // Example: extent width 180 and visible width 120 → the text overflows, so the
            // indicator is set to true; once the text fits it goes back to false.
            ShowOverflowIndicator = _contentHost.ExtentWidth > _contentHost.ActualWidth;
        }
    }
}
