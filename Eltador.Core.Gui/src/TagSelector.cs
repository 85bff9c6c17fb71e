/*
 * A tag-picking control: its items are the selected tags, and a text box and popup list in its
 * template offer the rest of AllTagsSource as suggestions that match the typed text. Picking a
 * suggestion by click or Return adds it to ItemsSource, which must be an IList. RemoveTagCommand
 * removes its parameter from that same list. Every change to the items re-runs the filter and
 * recomputes IsSuggestionAvailable, which decides whether the popup may open. While the popup is
 * open, the control watches input for the whole application, so a mouse press outside both the
 * control and the popup closes it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;

namespace Eltador.Core.Gui;

[TemplatePart(Name = "PART_InputTextBox", Type = typeof(TextBox))]
[TemplatePart(Name = "PART_SuggestionsList", Type = typeof(Selector))]
[TemplatePart(Name = "PART_SuggestionPopup", Type = typeof(Popup))]
public class TagSelector : ItemsControl
{
    #region Fields

    /// <summary>
    /// These template parts are null until OnApplyTemplate finds them, and they stay null when the
    /// template lacks that part, which is why several methods test them first.
    /// </summary>
    private TextBox _inputTextBox;
    private Popup _suggestionPopup;
    private Selector _suggestionSelector;

    #endregion

    #region Dependency Properties

    public static readonly DependencyProperty IsPopupOpenProperty =
        DependencyProperty.Register(nameof(IsPopupOpen), typeof(bool), typeof( TagSelector), new PropertyMetadata(false, IsPopupOpen_OnPropertyChanged));

    public bool IsPopupOpen
    {
        get => (bool)GetValue(IsPopupOpenProperty);
        set => SetValue(IsPopupOpenProperty, value);
    }

    /// <summary>
    /// Subscribes to the application-wide PreProcessInput when the popup opens and unsubscribes
    /// when it closes, so outside clicks are watched only while it is open. The equality check
    /// keeps the handler from being added twice.
    /// </summary>
    private static void IsPopupOpen_OnPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var selector = ( TagSelector)d;

        if(e.NewValue == null)
            return;

        bool oldValue = (e.OldValue as bool?) ?? false;
        bool newValue = (bool)e.NewValue;
        if(newValue == oldValue)
            return;

        if(newValue)
            InputManager.Current.PreProcessInput += selector.InputManager_OnPreProcessInput;
        else
            InputManager.Current.PreProcessInput -= selector.InputManager_OnPreProcessInput;
    }

    public static readonly DependencyProperty AllTagsSourceProperty = DependencyProperty.Register(
        nameof(AllTagsSource), typeof(IEnumerable), typeof( TagSelector), new PropertyMetadata(AllTagsSource_OnPropertyChangedCallback));

    private static readonly DependencyPropertyKey AllTagsPropertyKey = DependencyProperty.RegisterReadOnly(
        nameof(AllTags), typeof(IEnumerable), typeof( TagSelector), new PropertyMetadata());

    public static readonly DependencyProperty AllTagsProperty = AllTagsPropertyKey.DependencyProperty;

    public IEnumerable AllTagsSource
    {
        get => (IEnumerable)GetValue(AllTagsSourceProperty);
        set => SetValue(AllTagsSourceProperty, value);
    }

    public IEnumerable AllTags => (IEnumerable)GetValue(AllTagsProperty);

    /// <summary>
    /// AllTags gets a one-time list snapshot of the source, or null when the source is null, so it
    /// does not follow later changes inside the source collection until AllTagsSource is set again.
    /// </summary>
    private static void AllTagsSource_OnPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var tagSelector = ( TagSelector)d;

        tagSelector.SetValue(AllTagsPropertyKey, tagSelector.AllTagsSource?.Cast<object>().ToList());
        tagSelector.UpdateIsSuggestionAvailable();
    }

    public static readonly DependencyProperty ValuePathProperty = DependencyProperty.Register(
        nameof(ValuePath), typeof(string), typeof( TagSelector), new PropertyMetadata(null));

    public string ValuePath
    {
        get => (string)GetValue(ValuePathProperty);
        set => SetValue(ValuePathProperty, value);
    }

    public static readonly DependencyProperty PromptTextProperty = DependencyProperty.Register(
        nameof(PromptText), typeof(string), typeof( TagSelector), new PropertyMetadata(null));

    public string PromptText
    {
        get => (string)GetValue(PromptTextProperty);
        set => SetValue(PromptTextProperty, value);
    }

    public static readonly DependencyProperty NoSuggestionsAvailableHintTextProperty = DependencyProperty.Register(
        nameof(NoSuggestionsAvailableHintText), typeof(string), typeof( TagSelector), new PropertyMetadata(null));

    public string NoSuggestionsAvailableHintText
    {
        get => (string)GetValue(NoSuggestionsAvailableHintTextProperty);
        set => SetValue(NoSuggestionsAvailableHintTextProperty, value);
    }

    private static readonly DependencyPropertyKey IsSuggestionAvailablePropertyKey = DependencyProperty.RegisterReadOnly(
        nameof(IsSuggestionAvailable), typeof(bool), typeof( TagSelector), new PropertyMetadata(false));

    public static readonly DependencyProperty IsSuggestionAvailableProperty = IsSuggestionAvailablePropertyKey.DependencyProperty;

    public bool IsSuggestionAvailable
    {
        get => (bool)GetValue(IsSuggestionAvailableProperty);
        private set => SetValue(IsSuggestionAvailablePropertyKey, value);
    }

    /// <summary>
    /// Compares counts only: with 3 selected tags and 5 source tags the result is true, and with 5
    /// and 5 it is false. A null source counts as 0, so nothing is available.
    /// </summary>
    private void UpdateIsSuggestionAvailable()
    {
        int numberOfTags = Items.Count;
        int numberOfSuggestions = AllTagsSource?.Cast<object>()?.Count() ?? 0;
        IsSuggestionAvailable = numberOfTags < numberOfSuggestions;
    }

    #endregion

    #region Commands

    public static RoutedCommand RemoveTagCommand { get; } = new RoutedCommand();

    #endregion

    #region Constructors

    /// <summary>
    /// Registers the default style keyed to this type, and a class-wide binding so RemoveTagCommand
    /// raised within any TagSelector reaches OnDeleteExecuted.
    /// </summary>
    static TagSelector()
    {
        DefaultStyleKeyProperty.OverrideMetadata(typeof( TagSelector), new FrameworkPropertyMetadata(typeof( TagSelector)));
        CommandManager.RegisterClassCommandBinding(typeof( TagSelector), new CommandBinding(RemoveTagCommand, OnDeleteExecuted, CanExecuteDelete));
    }

    /// <summary>
    /// Focus that lands on the control itself is passed on to the input text box. Escape is marked
    /// handled only when there was an open popup to close; otherwise it goes on to other handlers.
    /// </summary>
    public TagSelector()
    {
        Focusable = true;
        GotFocus += (sender, args) =>
        {
            if(_inputTextBox is not null)
            {
                _inputTextBox.Focus();
                Keyboard.Focus(_inputTextBox);
            }
        };
        PreviewKeyDown += (sender, args) =>
        {
            if(args.Key != Key.Escape)
                return;

            if(IsPopupOpen)
            {
                ClosePopup();
                args.Handled = true;
            }
        };
    }

    #endregion

    #region Command Helpers

    /// <summary>
    /// Until the template supplies an input box, the query is left unhandled. After that, removal
    /// is allowed whenever a parameter is given, and the query stops here.
    /// </summary>
    private static void CanExecuteDelete(object sender, CanExecuteRoutedEventArgs e)
    {
        if(((TagSelector)sender)._inputTextBox is null)
            return;

        e.CanExecute = e.Parameter != null;
        e.Handled = true;
    }

    /// <summary>
    /// Removes the parameter from ItemsSource, which must implement IList. A source without change
    /// notifications is refreshed by hand so that the removed tag disappears and OnItemsChanged
    /// runs.
    /// </summary>
    private static void OnDeleteExecuted(object sender, ExecutedRoutedEventArgs e)
    {
        var tagControl = (TagSelector)sender;
        ((IList)tagControl.ItemsSource).Remove(e.Parameter);

        if(tagControl.ItemsSource is not INotifyCollectionChanged)
        {
            tagControl.Items.Refresh();
        }

        e.Handled = true;
    }

    #endregion

    #region Override

    protected override DependencyObject GetContainerForItemOverride()
    {
        return new TagSelectorItem();
    }

    /// <summary>
    /// Binds the container's Value to ValuePath on the item. With a null ValuePath the binding has
    /// no path and yields the item itself, which suits plain string tags.
    /// </summary>
    protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
    {
        base.PrepareContainerForItemOverride(element, item);

        (element as TagSelectorItem)?.SetBinding(TagSelectorItem.ValueProperty, new Binding(ValuePath) {Source = item});
    }

    /// <summary>
    /// A TagSelectorItem, or an element named PART_InputTextBox, is shown as it is rather than
    /// wrapped in a new TagSelectorItem.
    /// </summary>
    protected override bool IsItemItsOwnContainerOverride(object item)
    {
        return item is TagSelectorItem || (item as FrameworkElement)?.Name is "PART_InputTextBox";
    }

    public override void OnApplyTemplate()
    {
        base.OnApplyTemplate();

        LayoutUpdated += (sender, args) =>
        {
            OnLayoutUpdated();
        };

        _inputTextBox = GetTemplateChild("PART_InputTextBox") as TextBox;

        if(_inputTextBox is not null)
        {
            // Gaining focus opens the popup if suggestions exist, losing focus closes it, and each
            // edit filters the suggestions again.
            _inputTextBox.GotKeyboardFocus += (sender, args) => OpenPopup();
            _inputTextBox.LostKeyboardFocus += (sender, args) => ClosePopup();
            _inputTextBox.TextChanged += (sender, args) => ApplyFilter();
        }

        _suggestionPopup = GetTemplateChild("PART_SuggestionPopup") as Popup;
        _suggestionSelector = GetTemplateChild("PART_SuggestionsList") as Selector;

        // A style applied to every suggestion container: pressing a mouse button picks that
        // suggestion, and hovering selects it so that Return acts on the item under the pointer.
        // The mouse-move handler casts to ListBoxItem, so the suggestion list must create
        // ListBoxItem containers.
        if(_suggestionSelector != null)
        {
            var style = new Style(typeof(Control));
            style.Setters.Add(new EventSetter(Control.PreviewMouseDownEvent, (MouseButtonEventHandler)OnSuggestionItemClicked));
            style.Setters.Add(new EventSetter(Control.MouseMoveEvent, (MouseEventHandler)OnSuggestionItemMouseMove));
            _suggestionSelector.ItemContainerStyle = style;
        }

        // Filters once at the start, so the suggestions leave out tags already selected before any
        // typing.
        ApplyFilter();
    }

    private void OnSuggestionItemMouseMove(object sender, MouseEventArgs e)
    {
        ((ListBoxItem)sender).IsSelected = true;
    }

    private void OnSuggestionItemClicked(object sender, MouseButtonEventArgs e)
    {
        // Maps the clicked container back to its data item, which is the object that gets added to
        // ItemsSource.
        object selectedItem = _suggestionSelector.ItemContainerGenerator.ItemFromContainer((DependencyObject)sender);
        SelectTag(selectedItem);
    }

    /// <summary>
    /// Adding or removing a tag changes which suggestions are shown and whether any remain, so both
    /// are recomputed.
    /// </summary>
    protected override void OnItemsChanged(NotifyCollectionChangedEventArgs e)
    {
        base.OnItemsChanged(e);
        ApplyFilter();
        UpdateIsSuggestionAvailable();
    }

    private void ApplyFilter()
    {
        if(_suggestionSelector != null && _inputTextBox != null)
        {
            // Clearing the filter and assigning it again makes the view re-run FilterSuggestions
            // against the current text and tags. Index 0 then highlights the first match.
            _suggestionSelector.Items.Filter = null;
            _suggestionSelector.Items.Filter = FilterSuggestions;

            _suggestionSelector.SelectedIndex = 0;
        }
    }

    /// <summary>
    /// Hides suggestions already selected and shows all of them when the text is empty. Otherwise
    /// it keeps items whose value contains the text, ignoring case under the current culture. The
    /// value is the item itself as a string or, with ValuePath set, that public property read by
    /// reflection. A missing or non-string value hides the item once text is typed. Example: typing
    /// "ba" keeps "Database" and hides "Cache".
    /// </summary>
    private bool FilterSuggestions(object obj)
    {
        if(Items.Contains(obj))
        return false;

        if(string.IsNullOrEmpty(_inputTextBox.Text))
            return true;

        string value;
        if(string.IsNullOrEmpty(ValuePath))
            value = obj as string;
        else
            value = obj.GetType().GetProperty(ValuePath)?.GetValue(obj) as string;

        return value != null && value.IndexOf(_inputTextBox.Text, StringComparison.CurrentCultureIgnoreCase) != -1;
    }

    /// <summary>
    /// A click anywhere on the control moves focus to the text box, and that opens the popup.
    /// </summary>
    protected override void OnMouseDown(MouseButtonEventArgs e)
    {
        base.OnMouseDown(e);
        _inputTextBox?.Focus();
    }

    /// <summary>
    /// Without an input box the key is ignored entirely, including the base handling.
    /// </summary>
    protected override void OnPreviewKeyDown(KeyEventArgs e)
    {
        if(_inputTextBox == null)
            return;

        base.OnPreviewKeyDown(e);

        switch(e.Key)
        {
            // Up stops at index 0 and Down moves one further. Both are marked handled so the keys
            // do not reach the text box.
            case Key.Up:
                if(_suggestionSelector != null && _suggestionSelector.SelectedIndex > 0)
                {
                    _suggestionSelector.SelectedIndex--;
                }
                e.Handled = true;
                break;

            case Key.Down:
                if(_suggestionSelector != null)
                {
                    _suggestionSelector.SelectedIndex++;
                }
                e.Handled = true;
                break;

            case Key.Return: // SelectedIndex is -1 if no item was selected
                // Return adds the highlighted suggestion only while the popup is open; otherwise
                // it is left unhandled.
                object selectedItem = _suggestionSelector?.SelectedItem;
                if(selectedItem != null && IsPopupOpen)
                {
                    SelectTag(selectedItem);
                    e.Handled = true;
                }
                break;
        }
    }

    #endregion

    #region Methods

    /// <summary>
    /// A tag already present is not added twice, but the text is still cleared. The add, or the
    /// manual refresh, comes before the close check so that OnItemsChanged has already updated
    /// IsSuggestionAvailable.
    /// </summary>
    private void SelectTag(object item)
    {
        if(!Items.Contains(item))
        {
            ((IList)ItemsSource).Add(item);

            if(ItemsSource is not INotifyCollectionChanged)
            {
                Items.Refresh();
            }
        }

        ClearInputText();
        ClosePopupIfNoSuggestionAvailable();
    }

    /// <summary>
    /// The popup opens only when the count shows at least one tag still unselected.
    /// </summary>
    private void OpenPopup()
    {
        if(!IsSuggestionAvailable)
        return;

        IsPopupOpen = true;
    }

    private void ClosePopupIfNoSuggestionAvailable()
    {
        if(IsSuggestionAvailable)
        return;

        ClosePopup();
    }

    private void ClosePopup()
    {
        IsPopupOpen = false;
    }

    private void OnLayoutUpdated()
    {
        if(_suggestionPopup != null && IsPopupOpen)
        {
            // Updating offset to fix popup position incorrect after scrolling
            var epsilon = 0.00001;
            // Adding and then subtracting the same tiny amount leaves the offset where it was,
            // while still changing the property twice.
            _suggestionPopup.HorizontalOffset += epsilon;
            _suggestionPopup.HorizontalOffset -= epsilon;
        }
    }

    /// <summary>
    /// Runs for all input in the application while the popup is open; only mouse button events go
    /// on to the outside-click check.
    /// </summary>
    private void InputManager_OnPreProcessInput(object sender, PreProcessInputEventArgs e)
    {
        if(e.StagingItem.Input is MouseButtonEventArgs eventArgs)
        {
            HandleGlobalMouseEvents(eventArgs);
        }
    }

    /// <summary>
    /// The popup's content is hit-tested apart from the control because it is not inside the
    /// control's visual tree. A press that hits neither clears keyboard focus, which also fires the
    /// text box's LostKeyboardFocus, and then closes the popup.
    /// </summary>
    private void HandleGlobalMouseEvents(MouseButtonEventArgs eventArgs)
    {
        bool HasHit(UIElement element)
        {
            Point point = eventArgs.GetPosition(element);
            return VisualTreeHelper.HitTest(element, point) != null;
        }

        if(eventArgs.RoutedEvent == Mouse.PreviewMouseDownEvent)
        {
            if(!HasHit(this) && !HasHit(_suggestionPopup.Child))
            {
                Keyboard.ClearFocus();
                ClosePopup();
            }
        }
    }

    /// <summary>
    /// Setting Text to null empties the box. If it held text, this raises TextChanged, which
    /// applies the filter again.
    /// </summary>
    private void ClearInputText()
    {
        if(_inputTextBox != null)
            _inputTextBox.Text = null;
    }

    #endregion
}
