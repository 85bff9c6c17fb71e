using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace Eltador.Core.Gui;

/// <summary>
/// An input text box with a clear button.
/// </summary>
public class ClearableInputTextBox : InputTextBox
{
    /// <summary>
    /// Gets the routed command that clears the text.
    /// </summary>
    public static RoutedCommand ClearTextCommand { get; } = new("ClearTextCommand", typeof(ClearableInputTextBox));

    /// <summary>
    /// Identifies the <see cref="ShowOverflowIndicator"/> dependency property.
    /// </summary>
    public static readonly DependencyProperty ShowOverflowIndicatorProperty;

    /// <summary>
    /// A routed event raised when text has been cleared.
    /// </summary>
    public static readonly RoutedEvent TextClearedEvent =
        EventManager.RegisterRoutedEvent(
            "TextCleared",
            RoutingStrategy.Bubble,
            typeof(RoutedEventHandler),
            typeof(ClearableInputTextBox));

    private static readonly DependencyPropertyKey CanClearPropertyKey =
        DependencyProperty.RegisterReadOnly(
            nameof(CanClear),
            typeof(bool),
            typeof(ClearableInputTextBox),
            new PropertyMetadata(false));

    /// <summary>
    /// Identifies the <see cref="CanClear"/> dependency property.
    /// </summary>
    public static readonly DependencyProperty CanClearProperty = CanClearPropertyKey.DependencyProperty;

    /// <summary>
    /// Identifies the <see cref="ConfirmTemplate"/> dependency property.
    /// </summary>
    public static readonly DependencyProperty ConfirmTemplateProperty =
        DependencyProperty.Register(
            nameof(ConfirmTemplate),
            typeof(DataTemplate),
            typeof(ClearableInputTextBox),
            new PropertyMetadata(default(DataTemplate)));

    private ScrollViewer? _contentHost;

    /// <summary>
    /// A routed event raised when text has been cleared.
    /// </summary>
    public event RoutedEventHandler TextCleared {
        add => AddHandler(TextClearedEvent, value);
        remove => RemoveHandler(TextClearedEvent, value);
    }

    /// <summary>
    /// Gets or sets a value indicating whether the text box should show an indicator
    /// showing that the text overflows the content area.
    /// </summary>
    public bool ShowOverflowIndicator {
        get => (bool)GetValue(ShowOverflowIndicatorProperty);
        set => SetValue(ShowOverflowIndicatorProperty, value);
    }

    /// <summary>
    /// Gets a value indicating whether the control can clear its content.
    /// </summary>
    public bool CanClear {
        get => (bool)GetValue(CanClearProperty);
        private set => SetValue(CanClearPropertyKey, value);
    }

    /// <summary>
    /// Gets or sets the confirm template.
    /// </summary>
    public DataTemplate? ConfirmTemplate {
        get => (DataTemplate?)GetValue(ConfirmTemplateProperty);
        set => SetValue(ConfirmTemplateProperty, value);
    }

    static ClearableInputTextBox()
    {
        ShowOverflowIndicatorProperty =
            DependencyProperty.Register(
                nameof(ShowOverflowIndicator),
                typeof(bool),
                typeof(ClearableInputTextBox),
                new FrameworkPropertyMetadata());

        DefaultStyleKeyProperty.OverrideMetadata(
            typeof(ClearableInputTextBox),
            new FrameworkPropertyMetadata(typeof(ClearableInputTextBox)));

        CommandManager.RegisterClassCommandBinding(
            typeof(ClearableInputTextBox),
            new CommandBinding(
                ClearTextCommand,
                ClearTextCommand_Executed,
                ClearTextCommand_CanExecute));

        EventManager.RegisterClassHandler(
            typeof(ClearableInputTextBox),
            PreviewMouseLeftButtonDownEvent,
            new MouseButtonEventHandler(SelectivelyIgnoreMouseButton),
            true);

        EventManager.RegisterClassHandler(
            typeof(ClearableInputTextBox), GotKeyboardFocusEvent, new RoutedEventHandler(SelectAllText), true);

        EventManager.RegisterClassHandler(
            typeof(ClearableInputTextBox), MouseDoubleClickEvent, new RoutedEventHandler(SelectAllText), true);

        EventManager.RegisterClassHandler(
            typeof(ClearableInputTextBox),
            PreviewKeyDownEvent,
            new KeyEventHandler(OnPreviewKeyDown),
            handledEventsToo: false);
    }

    private static void ClearTextCommand_CanExecute(object sender, CanExecuteRoutedEventArgs? e)
    {
        var tb = (ClearableInputTextBox)sender;

        e!.CanExecute = tb.CanClear;
        // Marked handled so the command does not route further and the clear button follows
        // CanClear alone.
        e.Handled = true;
    }

    private static void ClearTextCommand_Executed(object sender, ExecutedRoutedEventArgs? e)
    {
        var tb = (ClearableInputTextBox)sender;
        // Clearing sets Text to null; the text box reads that back as an empty string, which makes
        // OnTextChanged set CanClear to false.
        tb.Text = null;

        var textClearedEventArgs = new RoutedEventArgs(TextClearedEvent);

        // TextCleared is raised only after the text has changed, so handlers see the empty box.
        tb.RaiseEvent(textClearedEventArgs);
    }

    private static void SelectivelyIgnoreMouseButton(object sender, MouseButtonEventArgs? e)
    {
        for (DependencyObject? parent = e!.OriginalSource as UIElement; parent != null; parent = VisualTreeHelper.GetParent(parent))
        {
            // If the click is on an IconButton, bail out and do not focus the text box,
            // otherwise the button will not do anything
            if (parent is IconButton) {
                break;
            }

            if (parent is ClearableInputTextBox tb)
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
                return;
            }
        }
    }

    private static void SelectAllText(object sender, RoutedEventArgs? e)
    {
        // If the focus changed and the text box did not gain focus, don't do anything
        if (e is KeyboardFocusChangedEventArgs keyboardEventArgs)
        {
            if (keyboardEventArgs.OldFocus is not DependencyObject oldKeyboardFocus ||
                FocusManager.GetFocusScope(oldKeyboardFocus) != FocusManager.GetFocusScope((ClearableInputTextBox)e.Source))
                return;
        }

        // originalSource is the textbox itself
        if (e!.OriginalSource is ClearableInputTextBox ttb) {
            ttb.SelectAll();
        }
    }

    private static void OnPreviewKeyDown(object sender, KeyEventArgs? e)
    {
        if (e!.Key == Key.Escape) {
            ((ClearableInputTextBox)sender).GetBindingExpression(TextProperty)?.UpdateTarget();
        }
    }

    /// <inheritdoc/>
    public override void OnApplyTemplate()
    {
        base.OnApplyTemplate();

        // The cast throws if the part is not a ScrollViewer; a missing part turns off overflow
        // tracking.
        _contentHost = (ScrollViewer)Template.FindName("PART_ContentHost", this);

        if (_contentHost != null)
        {
            // These handlers are added on each template application, so applying a template twice
            // makes every evaluation run twice.
            Loaded += (_, _) => EvaluateTextOverflow();
            // Size and text changes reach this point before layout, so the overflow check is
            // deferred to Loaded priority.
            SizeChanged += (_, _) => Dispatcher.InvokeAsync(EvaluateTextOverflow, DispatcherPriority.Loaded);
            TextChanged += (_, _) => Dispatcher.InvokeAsync(EvaluateTextOverflow, DispatcherPriority.Loaded);
        }
    }

    /// <inheritdoc/>
    protected override void OnTextChanged(TextChangedEventArgs e)
    {
        base.OnTextChanged(e);

        // Update our extended properties
        CanClear = !string.IsNullOrEmpty(Text);
        // Requery makes buttons bound to ClearTextCommand pick up the new CanClear right away.
        CommandManager.InvalidateRequerySuggested();
    }

    private void EvaluateTextOverflow()
    {
        // ExtentWidth will be larger and actually useful once the text overflows
        ShowOverflowIndicator = _contentHost!.ExtentWidth > _contentHost.ActualWidth;
    }
}
