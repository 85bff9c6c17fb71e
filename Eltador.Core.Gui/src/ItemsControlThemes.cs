/*
 * Supplies attached properties for styling: a NoItemsMessage value for ItemsControl templates, and
 * a read-only IsHighlighted flag that is true while the mouse is over an element or while a
 * context menu opened on it, or on one of its descendants, is showing. Setting
 * HighlightIfContextMenuOpen to true hooks MouseEnter and MouseLeave on that element. A class
 * handler registered in the static constructor sees each ContextMenu Opened event, walks up from
 * the menu's placement target and makes each opted-in ancestor the current menu target in turn.
 * One static field holds that target, so after the walk the outermost opted-in ancestor keeps the
 * context-menu highlight, and a private IsContextMenuOpen flag keeps it lit when the mouse leaves
 * while the menu is open.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Eltador.Core.Gui
{
    /// <summary>
    /// Helper class for styling <see cref="ItemsControl"/> controls.
    /// </summary>
    public static class ItemsControlThemes
    {
        /// <summary>
        /// Identifies the attached property <see cref="NoItemsMessage"/>.
        /// </summary>
        public static readonly DependencyProperty NoItemsMessageProperty =
            DependencyProperty.RegisterAttached(
            "NoItemsMessage",
            typeof(object),
            typeof(ItemsControlThemes),
            new PropertyMetadata(null));

        /// <summary>
        /// The key stays private so only this class can write IsHighlighted; other code can only
        /// read it through IsHighlightedProperty.
        /// </summary>
        private static readonly DependencyPropertyKey IsHighlightedPropertyKey =
            DependencyProperty.RegisterAttachedReadOnly(
            "IsHighlighted",
            typeof(bool),
            typeof(ItemsControlThemes),
            new PropertyMetadata(false));

        /// <summary>
        /// Identifies the attached read-only property <see cref="IsHighlighted"/>.
        /// </summary>
        public static readonly DependencyProperty IsHighlightedProperty =
            IsHighlightedPropertyKey.DependencyProperty;

        /// <summary>
        /// True only while the element is the current context-menu target; OnMouseEvent ORs it into
        /// the highlight so that leaving with the mouse does not clear the highlight while the menu
        /// is still open.
        /// </summary>
        private static readonly DependencyProperty IsContextMenuOpenProperty =
            DependencyProperty.RegisterAttached(
            "IsContextMenuOpen",
            typeof(bool),
            typeof(ItemsControlThemes),
            new PropertyMetadata(false));

        /// <summary>
        /// Identifies the attached property <see cref="HighlightIfContextMenuOpen"/>.
        /// </summary>
        public static readonly DependencyProperty HighlightIfContextMenuOpenProperty =
            DependencyProperty.RegisterAttached(
            "HighlightIfContextMenuOpen",
            typeof(bool),
            typeof(ItemsControlThemes),
            new PropertyMetadata(false, OnHighlightIfContextMenuOpenChanged));

        /// <summary>
        /// Shared by all elements: the single element currently highlighted because a context menu
        /// opened over it, or null when there is none.
        /// </summary>
        private static FrameworkElement _currentContextMenuTarget;

        /// <summary>
        /// Returns the value of the attached property <see cref="NoItemsMessageProperty"/>.
        /// </summary>
        public static object GetNoItemsMessage(ItemsControl obj)
        {
            return obj.GetValue(NoItemsMessageProperty);
        }

        /// <summary>
        /// Sets the value of the attached property <see cref="NoItemsMessageProperty"/>.
        /// </summary>
        public static void SetNoItemsMessage(ItemsControl obj, object value)
        {
            obj.SetValue(NoItemsMessageProperty, value);
        }

        /// <summary>
        /// Returns the value of the attached property <see cref="IsHighlightedProperty"/>.
        /// </summary>
        public static bool GetIsHighlighted(FrameworkElement obj)
        {
            return (bool)obj.GetValue(IsHighlightedProperty);
        }

        /// <summary>
        /// Private, so only the mouse and context-menu logic below can change the read-only
        /// property.
        /// </summary>
        private static void SetIsHighlighted(FrameworkElement obj, bool value)
        {
            obj.SetValue(IsHighlightedPropertyKey, value);
        }

        /// <summary>
        /// Returns the value of the attached property <see cref="HighlightIfContextMenuOpenProperty"/>.
        /// </summary>
        public static bool GetHighlightIfContextMenuOpen(FrameworkElement obj)
        {
            return (bool)obj.GetValue(HighlightIfContextMenuOpenProperty);
        }

        /// <summary>
        /// Sets the value of the attached property <see cref="HighlightIfContextMenuOpenProperty"/>.
        /// </summary>
        public static void SetHighlightIfContextMenuOpen(FrameworkElement obj, bool value)
        {
            obj.SetValue(HighlightIfContextMenuOpenProperty, value);
        }

        /// <summary>
        /// WPF calls this only when the value actually changes, so setting true twice does not
        /// subscribe the mouse handlers twice, and setting false removes the same static handlers.
        /// </summary>
        private static void OnHighlightIfContextMenuOpenChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            FrameworkElement frameworkElement = (FrameworkElement)d;
            if ((bool)e.NewValue)
            {
                frameworkElement.MouseEnter += OnMouseEnter;
                frameworkElement.MouseLeave += OnMouseLeave;
            }
            else
            {
                frameworkElement.MouseEnter -= OnMouseEnter;
                frameworkElement.MouseLeave -= OnMouseLeave;
            }
        }

        #region HighlightIfContextMenuOpen implementation

        /// <summary>
        /// The class handler applies to every ContextMenu in the application, not only menus on
        /// opted-in elements; OnContextMenuOpened filters them by walking the tree.
        /// </summary>
        static ItemsControlThemes()
        {
            EventManager.RegisterClassHandler(typeof(ContextMenu), ContextMenu.OpenedEvent, new RoutedEventHandler(OnContextMenuOpened));
        }

        /// <summary>
        /// Starts from PlacementTarget because the menu itself sits in its own popup tree; a menu
        /// with no placement target skips the loop. Example: a menu on an item inside an opted-in
        /// list checks the item first, then its parents, until it reaches the list, which becomes
        /// the target.
        /// </summary>
        private static void OnContextMenuOpened(object sender, RoutedEventArgs e)
        {
            ContextMenu contextMenu = (ContextMenu)sender;
            //Walk up the Visual Tree
            DependencyObject currentTarget = contextMenu.PlacementTarget;
            while (currentTarget != null)
            {
                FrameworkElement frameworkElement = currentTarget as FrameworkElement;
                if ((frameworkElement != null) && GetHighlightIfContextMenuOpen(frameworkElement))
                {
                    ApplyHighlightOnContextMenuOpened(frameworkElement, contextMenu);
                }
                currentTarget = VisualTreeHelper.GetParent(currentTarget);
            }
        }

        /// <summary>
        /// A local function captures this element and this menu, so the Closed handler can unhook
        /// itself and release only the target it set.
        /// </summary>
        private static void ApplyHighlightOnContextMenuOpened(FrameworkElement frameworkElement, ContextMenu contextMenu)
        {
            contextMenu.Closed += ContextMenu_Closed;
            SetCurrentContextMenuTarget(frameworkElement);

            void ContextMenu_Closed(object s, RoutedEventArgs r)
            {
                contextMenu.Closed -= ContextMenu_Closed;
                // Skips the reset when a later menu, or an outer ancestor in the same walk, has
                // already taken over the shared target.
                if (_currentContextMenuTarget == frameworkElement)
                {
                    SetCurrentContextMenuTarget(null);
                }
            }
        }

        /// <summary>
        /// The old target is released before the field is overwritten. On release it stays
        /// highlighted only if the mouse is still over it (IsMouseOver), and passing null only
        /// releases. Example: target A, then B → A gets IsContextMenuOpen false and IsHighlighted
        /// equal to its mouse-over state, and B gets both flags true.
        /// </summary>
        private static void SetCurrentContextMenuTarget(FrameworkElement currentContextMenuTarget)
        {
            if (_currentContextMenuTarget != null)
            {
                _currentContextMenuTarget.SetValue(IsContextMenuOpenProperty, false);
                SetIsHighlighted(_currentContextMenuTarget, (bool)_currentContextMenuTarget.GetValue(UIElement.IsMouseOverProperty));
            }

            _currentContextMenuTarget = currentContextMenuTarget;

            if (_currentContextMenuTarget != null)
            {
                _currentContextMenuTarget.SetValue(IsContextMenuOpenProperty, true);
                SetIsHighlighted(_currentContextMenuTarget, true);
            }
        }

        private static void OnMouseEnter(object sender, RoutedEventArgs e) => OnMouseEvent(sender, true);

        private static void OnMouseLeave(object sender, RoutedEventArgs e) => OnMouseEvent(sender, false);

        private static void OnMouseEvent(object sender, bool entered)
        {
            FrameworkElement frameworkElement = (FrameworkElement)sender;
            // Example: the mouse leaves while the element's context menu is open → entered is
            // false but IsContextMenuOpen is true, so the highlight stays on.
            SetIsHighlighted(frameworkElement, entered || (bool)frameworkElement.GetValue(IsContextMenuOpenProperty));
        }

        #endregion
    }
}
