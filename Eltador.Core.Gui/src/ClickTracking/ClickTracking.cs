/*
 * Turns left mouse presses on tracked controls into dotted breadcrumb paths, which are raised
 * through ClickPathGenerated. StartClickTracking attaches one shared preview-left-button-down
 * class handler to a fixed set of control types and to Hyperlink. It also runs any registrations
 * that RegisterForClickTracking queued earlier; later registrations attach at once. ReportClick
 * filters each press, then GenerateClickTrackingPath walks up from the original source and adds a
 * Type_Id step for each qualifying element. Ids set through the Id property or the GenerateId
 * event take precedence over ids derived from commands, bindings or x:Name.
 */
using System;
using System.Linq;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

namespace Eltador.Core.Gui.ClickTracking
{
    /// <summary>
    /// A handler reports an id by setting e.Id; an empty or whitespace value counts as no id.
    /// </summary>
    public delegate void GenerateIdEventHandler(object sender, GenerateIdEventArgs e);

    /// <summary>
    /// The constructor ties every instance to GenerateIdEvent, so RaiseEvent needs no further
    /// setup.
    /// </summary>
    public class GenerateIdEventArgs : RoutedEventArgs
    {
        public string Id { get; set; }

        public GenerateIdEventArgs()
            : base(ClickTracking.GenerateIdEvent)
        { }
    }

    public static class ClickTracking
    {
        #region Global initialisation
        /// <summary>
        /// Matches whitespace, underscores and dots, which would clash with the '_' between type
        /// and id and the '.' between path steps. Explicit ids containing them are rejected, and
        /// generated ids have them stripped.
        /// </summary>
        private static readonly Regex IdentifierValidator = new Regex(@"[\s_\.]", RegexOptions.Compiled);
        /// <summary>
        /// Maps each type registered through RegisterForClickTracking to its id source property,
        /// which may be null. GetImplicitId searches it for a key that the element is an instance
        /// of.
        /// </summary>
        private static readonly IDictionary<Type, DependencyProperty> IdProperties =
            new ConcurrentDictionary<Type, DependencyProperty>();
        /// <summary>
        /// Exact types whose clicked instance always gets its own step, since the ancestor walk
        /// begins above the original source.
        /// </summary>
        private static readonly HashSet<Type> TerminalElementTypes = new HashSet<Type>();
        private static readonly List<Action> PendingEventRegistrations = new List<Action>();

        private static readonly MouseButtonEventHandler MouseButtonDownHandler =
                new MouseButtonEventHandler(OnPreviewLeftMouseButtonDown);

        /// <summary>
        /// The coercion callback throws on invalid characters, so a bad id fails where it is set
        /// rather than when a click is reported.
        /// </summary>
        public static readonly DependencyProperty IdProperty = DependencyProperty.RegisterAttached(
            "Id", typeof(string), typeof(ClickTracking),
            new PropertyMetadata(null, null, CoerceId)
        );

        public static readonly RoutedEvent GenerateIdEvent = EventManager.RegisterRoutedEvent(
            "GenerateId", RoutingStrategy.Direct, typeof(GenerateIdEventHandler), typeof(ClickTracking)
        );

        private static readonly List<Type> TrackedTypes = new List<Type>
        {
            typeof(ButtonBase),
            typeof(RangeBase),
            typeof(TextBox),
            typeof(InputFilepath),
            typeof(DatePicker),
            typeof(TagSelector),
            typeof(ItemsSlider),
            typeof(ComboBoxItem),
            typeof(ListBoxItem),
            typeof(TabItem),
            typeof(MenuItem),
            typeof(TreeViewItem),
        };

        /// <summary>
        /// Set once by StartClickTracking; until then RegisterForClickTracking queues its
        /// registrations.
        /// </summary>
        private static bool _initialised;
        /// <summary>
        /// One press reaches the class handler of every tracked element on its route, always with
        /// the same timestamp. Storing the last timestamp means only the first of those handlers
        /// reports the press.
        /// </summary>
        private static int _lastClickEventTime;
        public static event EventHandler<string> ClickPathGenerated;
        #endregion

        #region Attached dependency properties
        public static string GetId(DependencyObject obj)
        {
            return (string)obj.GetValue(IdProperty);
        }

        public static void SetId(DependencyObject obj, string value)
        {
            obj.SetValue(IdProperty, value);
        }
        #endregion

        #region IDs for specific types
        /// <summary>
        /// Null passes through. An id such as "save button" or "save.button" throws
        /// ArgumentException, while "SaveButton" is returned unchanged.
        /// </summary>
        private static object CoerceId(DependencyObject d, object baseValue)
        {
            if (baseValue != null && IdentifierValidator.IsMatch((string)baseValue))
            {
                throw new ArgumentException("IDs must not contain whitespace, underscores, or dots.");
            }

            return baseValue;
        }
        #endregion

        #region IDs using events

        // Called when someone is doing click tracking and finds an element without an ID.
        public static void AddGenerateIdHandler(UIElement element, GenerateIdEventHandler handler)
        {
            // GetExplicitId raises the event only when the element's Id property is null or blank,
            // so this handler never overrides an Id set directly.
            element.AddHandler(GenerateIdEvent, handler);
        }

        public static void RemoveGenerateIdHandler(UIElement element, GenerateIdEventHandler handler)
        {
            element.RemoveHandler(GenerateIdEvent, handler);
        }

        public static readonly DependencyProperty BindingPathSourceProperty = DependencyProperty.RegisterAttached(
            "BindingPathSource", typeof(DependencyProperty), typeof(ClickTracking),
            new PropertyMetadata(null, OnBindingPathSourceChanged)
        );

        // Used by clients in XAML.
        public static DependencyProperty GetBindingPathSource(UIElement obj)
        {
            return (DependencyProperty)obj.GetValue(BindingPathSourceProperty);
        }

        // Used by clients in XAML.
        public static void SetBindingPathSource(UIElement obj, DependencyProperty value)
        {
            obj.SetValue(BindingPathSourceProperty, value);
        }

        #region id generator for binding path sources
        /// <summary>
        /// Adds the handler only on a change from null, so switching from one property to another
        /// keeps a single handler. Clearing to null removes it; a fresh delegate works here because
        /// delegates compare by target and method.
        /// </summary>
        private static void OnBindingPathSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var el = (UIElement)d;
            if (e.NewValue != null && e.OldValue == null)
            {
                el.AddHandler(GenerateIdEvent, new GenerateIdEventHandler(GenerateIdFromBindingPath));
            }
            else if (e.NewValue == null)
            {
                el.RemoveHandler(GenerateIdEvent, new GenerateIdEventHandler(GenerateIdFromBindingPath));
            }
        }

        /// <summary>
        /// For example, with BindingPathSource set to TextBox.TextProperty and Text bound to
        /// Settings.UserName, the id becomes UserName; with no binding it stays null.
        /// </summary>
        private static void GenerateIdFromBindingPath(object sender, GenerateIdEventArgs e)
        {
            var el = (UIElement)sender;
            e.Id = LastBindingPathComponent(el, GetBindingPathSource(el));
        }
        #endregion
        #endregion

        #region Bypassing
        /// <summary>
        /// When true, presses on the element itself go unreported, and when it is an ancestor it
        /// always contributes a path step.
        /// </summary>
        public static readonly DependencyProperty BypassProperty = DependencyProperty.RegisterAttached(
            "Bypass", typeof(bool), typeof(ClickTracking),
            new PropertyMetadata(false)
        );

        // Used by clients in XAML.
        public static bool GetBypass(DependencyObject obj)
        {
            return (bool)obj.GetValue(BypassProperty);
        }

        // Used by clients in XAML.
        public static void SetBypass(DependencyObject obj, bool value)
        {
            obj.SetValue(BypassProperty, value);
        }
        #endregion

        #region Selecting elements for tracking
        /// <summary>
        /// The type joins TerminalElementTypes only after registration succeeds, so a rejected
        /// duplicate leaves the set unchanged.
        /// </summary>
        public static void RegisterTerminalElementForClickTracking<T>(
            RoutedEvent clickEvent, DependencyProperty idSourceProperty = null
        )
                where T : DependencyObject
        {
            RegisterForClickTracking<T>(clickEvent, idSourceProperty);

            TerminalElementTypes.Add(typeof(T));
        }

        /// <summary>
        /// Each type may be registered once, and the id source property must be declared by T or by
        /// a base of T. Before StartClickTracking, the class-handler call is queued in a closure
        /// that captures type and clickEvent.
        /// </summary>
        public static void RegisterForClickTracking<T>(RoutedEvent clickEvent, DependencyProperty idSourceProperty = null)
                where T : DependencyObject
        {
            var type = typeof(T);
            if (IdProperties.ContainsKey(type))
            {
                throw new InvalidOperationException("Type already registered.");
            }

            if (idSourceProperty != null && !idSourceProperty.OwnerType.IsAssignableFrom(type))
            {
                throw new ArgumentException("Property does not apply to type T.", nameof(idSourceProperty));
            }

            IdProperties.Add(type, idSourceProperty);
            if (!_initialised)
            {
                PendingEventRegistrations.Add(() =>
                    EventManager.RegisterClassHandler(type, clickEvent, MouseButtonDownHandler));
            }
            else
            {
                EventManager.RegisterClassHandler(type, clickEvent, MouseButtonDownHandler);
            }
        }
        #endregion

        #region Tracking actual clicks
        /// <summary>
        /// A second call throws. The fixed types are wired first, then queued registrations run in
        /// the order they were made.
        /// </summary>
        public static void StartClickTracking()
        {
            if (_initialised)
            {
                throw new InvalidOperationException("Click tracking has already been initialized.");
            }

            foreach (var trackedType in TrackedTypes)
            {
                EventManager.RegisterClassHandler(trackedType, UIElement.PreviewMouseLeftButtonDownEvent, MouseButtonDownHandler);
            }

            // Hyperlink is a ContentElement, not a UIElement, so it needs the ContentElement event
            // field.
            EventManager.RegisterClassHandler(typeof(Hyperlink), ContentElement.PreviewMouseLeftButtonDownEvent, MouseButtonDownHandler);

            foreach (var registerEvents in PendingEventRegistrations)
            {
                registerEvents();
            }

            PendingEventRegistrations.Clear();

            _initialised = true;
        }

        private static void OnPreviewLeftMouseButtonDown(object sender, MouseButtonEventArgs e)
        {
            ReportClick((DependencyObject)sender, e);
        }

        public static void ReportClick(DependencyObject sender, MouseButtonEventArgs e)
        {
            // A bypassed element still reports when the press started on an element whose type is
            // named TextBoxView.
            if (GetBypass(sender) && e.OriginalSource.GetType().Name != "TextBoxView")
            {
                return;
            }

            if (sender is TabItem tab && tab.IsSelected)
            {
                return;
            }

            if (e.Timestamp == _lastClickEventTime)
            {
                return;
            }

            // The timestamp is stored before the window check, so a press later filtered out as
            // outside Eltador windows still suppresses the other handlers for that press.
            _lastClickEventTime = e.Timestamp;

            // Only windows whose type comes from an assembly with Eltador in its name are
            // tracked.
            if (IsEltadorWindow(Window.GetWindow(sender)))
            {
                var path = GenerateClickTrackingPath(sender, e);
                if (!string.IsNullOrWhiteSpace(path))
                {
                    ClickPathGenerated?.Invoke(null, path);
                }
            }
        }

        /// <summary>
        /// The stack receives the innermost step first, and string.Join enumerates it from the top,
        /// so the path reads outermost to innermost. For example, pressing the content of a Button
        /// with Id Save, inside an unnamed SettingsView UserControl in an unnamed MainWindow,
        /// yields MainWindow.SettingsView.Button_Save.
        /// </summary>
        private static string GenerateClickTrackingPath(DependencyObject element, MouseButtonEventArgs e)
        {
            string BuildPathStep(DependencyObject stepElement, string id)
            {
                if (id != null)
                {
                    id = NonEmptyStringOrNull(IdentifierValidator.Replace(id, string.Empty));
                }

                // "Save As" becomes "SaveAs"; an id that strips to nothing leaves just the type
                // name.
                return id != null ? $"{stepElement.GetType().Name}_{id}" : stepElement.GetType().Name;
            }

            var pathSteps = new Stack<string>();
            if (TerminalElementTypes.Contains(element.GetType()))
            {
                var id = GetExplicitId(element) ?? GetImplicitId(element);
                pathSteps.Push(BuildPathStep(element, id));
            }

            foreach (var ancestor in VisualAncestors((DependencyObject)e.OriginalSource))
            {
                var explicitId = GetExplicitId(ancestor);
                // The sender and bypassed ancestors always produce a step, falling back to an
                // implicit id.
                if (ancestor == element || GetBypass(ancestor))
                {
                    explicitId = explicitId ?? GetImplicitId(ancestor);
                }
                else if (ancestor is Window ||
                    ancestor is UserControl ||
                    ancestor is Selector
                )
                {
                    explicitId = explicitId ?? GetImplicitId(ancestor);
                }
                else if (ancestor is UIElement && explicitId != null)
                {
                }
                else
                {
                    continue;
                }

                pathSteps.Push(BuildPathStep(ancestor, explicitId));
            }

            return string.Join(".", pathSteps);
        }

        /// <summary>
        /// Runs for every visited ancestor, so each UIElement on the route without an Id gets a
        /// GenerateId event. Non-UIElements such as Hyperlink depend on the Id property alone.
        /// </summary>
        private static string GetExplicitId(DependencyObject element)
        {
            var elementId = NonEmptyStringOrNull(GetId(element));
            if (elementId == null && element is UIElement uiElement)
            {
                var args = new GenerateIdEventArgs();
                uiElement.RaiseEvent(args);
                elementId = NonEmptyStringOrNull(args.Id);
            }

            return elementId;
        }

        /// <summary>
        /// The order of preference is a command name for command sources, then the type-specific
        /// binding path from the lazy name function, then a registered id source property, then
        /// x:Name.
        /// </summary>
        private static string GetImplicitId(DependencyObject element)
        {
            var name = new Func<string>(() =>
            {
                switch (element)
                {
                    // Buttons return from the function here, so registered id properties are never
                    // consulted for them. Only x:Name remains as a fallback when neither IsCancel
                    // nor IsDefault is set.
                    case Button btn:
                        {
                            if (btn.IsCancel)
                            {
                                return "Cancel";
                            }

                            return btn.IsDefault ? "Default" : null;
                        }

                    case ToggleButton toggle:
                        return LastBindingPathComponent(toggle, ToggleButton.IsCheckedProperty);
                    case TextBox textBox:
                        return LastBindingPathComponent(textBox, TextBox.TextProperty);
                    case RangeBase range:
                        return LastBindingPathComponent(range, RangeBase.ValueProperty);
                    case InputFilepath inputFilepath:
                        return LastBindingPathComponent(inputFilepath, InputFilepath.FilepathProperty);
                    case DatePicker datePicker:
                        return LastBindingPathComponent(datePicker, DatePicker.SelectedDateProperty);
                    case Selector selector:
                        return LastBindingPathComponent(selector, Selector.SelectedItemProperty) ??
                               LastBindingPathComponent(selector, Selector.SelectedValueProperty);
                    case TreeView tree:
                        return LastBindingPathComponent(tree, TreeView.SelectedItemProperty) ??
                               LastBindingPathComponent(tree, TreeView.SelectedValueProperty);
                    case TagSelector tagSelector:
                        return LastBindingPathComponent(tagSelector, ItemsControl.ItemsSourceProperty);
                }

                // When several registered types match, the choice follows the dictionary's
                // enumeration order, which ConcurrentDictionary does not define. With no match,
                // the default pair has a null Value and the result is null.
                var idProperty = IdProperties.FirstOrDefault(kvp => kvp.Key.IsInstanceOfType(element));
                return idProperty.Value != null ? LastBindingPathComponent(element, idProperty.Value) : null;
            });

            if (element is ICommandSource commandSource)
            {
                string commandName = null;
                if (commandSource.Command is RoutedCommand routedCommand)
                {
                    // Command IDs will be scoped to the target element so this ID will be sufficiently unique.
                    commandName = routedCommand.Name;
                }
                else
                {
                    // For other commands the name is the last component of the Command binding
                    // path, so {Binding Editor.SaveCommand} gives SaveCommand.
                    DependencyProperty property = null;
                    switch (element)
                    {
                        case ButtonBase _:
                            property = ButtonBase.CommandProperty;
                            break;
                        case MenuItem _:
                            property = MenuItem.CommandProperty;
                            break;
                        case Hyperlink _:
                            property = Hyperlink.CommandProperty;
                            break;
                    }

                    if (property != null)
                    {
                        commandName = LastBindingPathComponent(element, property);
                    }
                }

                if (commandName != null)
                {
                    return commandName;
                }
            }

            // An unnamed element yields the empty default of NameProperty, which BuildPathStep
            // turns into a bare type name.
            return name() ?? (string)element.GetValue(FrameworkElement.NameProperty);
        }

        // This method linearizes the visual tree into "element visual ancestry".
        private static IEnumerable<DependencyObject> VisualAncestors(DependencyObject element)
        {
            while (true)
            {
                // Tries the content-element parent first, then the visual parent, then the logical
                // parent; the walk ends when all of them are null.
                element =
                    (element as FrameworkContentElement)?.Parent ??
                    VisualTreeHelper.GetParent(element) ??
                    LogicalTreeHelper.GetParent(element);

                // A borderless window owned by an Eltador window continues into its owner, so its
                // clicks appear under the owner's path.
                if (element is Window { WindowStyle: WindowStyle.None } window && IsEltadorWindow(window.Owner))
                {
                    element = window.Owner;
                }

                // Context menus and popups are replaced by their placement target, which puts
                // their items under the element that opened them; a null target ends the walk.
                if (element is ContextMenu contextMenu)
                {
                    element = contextMenu.PlacementTarget;
                }

                if (element is Popup popup)
                {
                    element = popup.PlacementTarget;
                }

                // A panel that hosts an ItemsControl's items is replaced by that ItemsControl, so
                // item clicks pass through the list control.
                if (element is Panel)
                {
                    element = ItemsControl.GetItemsOwner(element) ?? element;
                }

                if (element == null)
                {
                    yield break;
                }

                yield return element;
            }
        }

        public static bool IsEltadorWindow(this Window window)
        {
            // The assembly name check is case-sensitive, and a null window counts as not an
            // Eltador window.
            return window?.GetType().Assembly.FullName.Contains("Eltador") ?? false;
        }
        #endregion

        #region Utility functions
        private static string NonEmptyStringOrNull(string str)
        {
            return string.IsNullOrWhiteSpace(str) ? null : str;
        }

        /// <summary>
        /// Gets an identifier for the given dependency property. In XAML, dependency property bindings can contain
        /// nested properties and nested indicies. Click tracking breadcrumbs are delimited by dots, so we take only
        /// the last path component of the binding.
        /// </summary>
        private static string LastBindingPathComponent(DependencyObject target, DependencyProperty property)
        {
            // For example, Orders[0].Customer.Name gives Name. Indexers survive, so Items[2] stays
            // as it is, and a missing binding or path gives null.
            return NonEmptyStringOrNull(BindingOperations.GetBindingExpression(target, property)?.ParentBinding.Path.Path?
                .Split('.').LastOrDefault());
        }
        #endregion
    }
}
