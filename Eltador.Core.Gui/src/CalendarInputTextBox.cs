using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace Eltador.Core.Gui;

/// <summary>
/// Provides a text box intended to be used within the calendar.
/// </summary>
public class CalendarInputTextBox : InputTextBox
{
    /// <summary>
    /// Identifies the <see cref="ShowOverflowIndicator"/> dependency property.
    /// </summary>
    public static readonly DependencyProperty ShowOverflowIndicatorProperty;

    private ScrollViewer? _contentHost;

    /// <summary>
    /// Gets or sets a value indicating whether the text box should show an indicator
    /// showing that the text overflows the content area.
    /// </summary>
    public bool ShowOverflowIndicator
    {
        get => (bool)GetValue(ShowOverflowIndicatorProperty);
        set => SetValue(ShowOverflowIndicatorProperty, value);
    }

    static CalendarInputTextBox()
    {
        ShowOverflowIndicatorProperty =
            DependencyProperty.Register(
                nameof(ShowOverflowIndicator),
                typeof(bool),
                typeof(CalendarInputTextBox),
                new FrameworkPropertyMetadata());

        DefaultStyleKeyProperty.OverrideMetadata(
            typeof(CalendarInputTextBox),
            new FrameworkPropertyMetadata(typeof(CalendarInputTextBox)));

        // handledEventsToo is true so this runs even after the inner text host has already handled
        // the press.
        EventManager.RegisterClassHandler(
            typeof(CalendarInputTextBox),
            PreviewMouseLeftButtonDownEvent,
            new MouseButtonEventHandler(SelectivelyIgnoreMouseButton),
            true);

        EventManager.RegisterClassHandler(typeof(CalendarInputTextBox), GotKeyboardFocusEvent, new RoutedEventHandler(SelectAllText), true);
        EventManager.RegisterClassHandler(typeof(CalendarInputTextBox), MouseDoubleClickEvent, new RoutedEventHandler(SelectAllText), true);
        // Escape throws away typed text by pulling the bound source value back in; without a
        // binding it does nothing.
        EventManager.RegisterClassHandler(typeof(CalendarInputTextBox), PreviewKeyDownEvent, new KeyEventHandler(OnPreviewKeyDown), handledEventsToo: false);
    }

    private static void SelectivelyIgnoreMouseButton(object sender, MouseButtonEventArgs? e)
    {
        // Walks upward from the clicked element, so a click inside a nested IconButton is found
        // before the text box that contains it.
        for (DependencyObject? parent = e!.OriginalSource as UIElement; parent != null; parent = VisualTreeHelper.GetParent(parent))
        {
            // If the click is on an IconButton, bail out and do not focus the text box,
            // otherwise the button will not do anything
            if (parent is IconButton) {
                break;
            }

            if (parent is CalendarInputTextBox tb)
            {
                if (tb.IsKeyboardFocusWithin) {
                    // If the text box is already focused, don't do anything
                    // and let the default mouse down behavior do its thing.
                    break;
                }

                // If the text box is not focused, focus it.
                tb.Focus();

                // Signal that the mouse event was handled
                e.Handled = true;
                // Handling the press stops the text host from placing the caret, so the select-all
                // from gaining focus is kept.
                return;
            }
        }
    }

    private static void SelectAllText(object sender, RoutedEventArgs? e)
    {
        // If the focus changed and the text box did not gain focus, don't do anything
        if (e is KeyboardFocusChangedEventArgs keyboardEventArgs)
        {
            // A null old focus, or one in a different focus scope, ends here, so select-all
            // happens only when focus moves within one scope.
            if (keyboardEventArgs.OldFocus is not DependencyObject oldKeyboardFocus ||
                FocusManager.GetFocusScope(oldKeyboardFocus) != FocusManager.GetFocusScope((CalendarInputTextBox)e.Source))
            { return; }
        }

        // originalSource is the textbox itself
        if (e!.OriginalSource is CalendarInputTextBox ttb) {
            ttb.SelectAll();
        }
    }

    private static void OnPreviewKeyDown(object sender, KeyEventArgs? e)
    {
        if (e!.Key == Key.Escape) {
            ((CalendarInputTextBox)sender).GetBindingExpression(TextProperty)?.UpdateTarget();
        }
    }

    /// <inheritdoc/>
    public override void OnApplyTemplate()
    {
        base.OnApplyTemplate();

        // The cast throws if the template has a PART_ContentHost that is not a ScrollViewer; a
        // missing part gives null and turns off overflow tracking.
        _contentHost = (ScrollViewer)Template.FindName("PART_ContentHost", this);

        if (_contentHost != null)
        {
            // These handlers are added on each template application, so applying a template twice
            // makes every evaluation run twice.
            Loaded += (_, _) => EvaluateTextOverflow();
            // Layout has not caught up when size or text changes, so the check is queued at Loaded
            // priority to read ExtentWidth after layout.
            SizeChanged += (_, _) => Dispatcher.InvokeAsync(EvaluateTextOverflow, DispatcherPriority.Loaded);
            TextChanged += (_, _) => Dispatcher.InvokeAsync(EvaluateTextOverflow, DispatcherPriority.Loaded);
            LostFocus += CalendarInputTextBox_LostFocus;
            LostKeyboardFocus += CalendarInputTextBox_LostFocus;
        }
    }

    /// <summary>
    /// Ensures the caret resets and text is scrolled back to start once the control
    /// goes out of focus.
    /// </summary>
    private void CalendarInputTextBox_LostFocus(object sender, RoutedEventArgs e)
    {
        // Setting the caret to 0 scrolls the host back to the start of the text; both focus events
        // are hooked so either one resets it.
        CaretIndex = 0;
    }

    private void EvaluateTextOverflow()
    {
        // ExtentWidth will be larger and actually useful once the text overflows
        ShowOverflowIndicator = _contentHost!.ExtentWidth > _contentHost.ActualWidth;
    }
}
