/*
 * An Expander that can be locked so that its expanded state cannot change. While IsLocked is true,
 * a coercion callback on IsExpanded rejects new values, and the class-level ToggleExpandedCommand
 * binding reports that it cannot execute. Changing IsLocked asks the command manager to requery,
 * so controls bound to the command update their enabled state.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Eltador.Core.Gui
{
    public class LockableExpander : Expander
    {
        public static readonly DependencyProperty IsLockedProperty =
            DependencyProperty.Register("IsLocked", typeof(bool), typeof(LockableExpander),
                new PropertyMetadata(false, OnIsLockedChanged));

        /// <summary>
        /// Routed command handled by the class bindings registered in the static constructor, for
        /// both plain Expanders and LockableExpanders.
        /// </summary>
        public static RoutedCommand ToggleExpandedCommand { get; } = new RoutedCommand("ToggleExpanded", typeof(LockableExpander));

        public bool IsLocked
        {
            get => (bool)GetValue(IsLockedProperty);
            set => SetValue(IsLockedProperty, value);
        }

        private static void OnIsLockedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Without this, controls bound to ToggleExpandedCommand would keep showing their old
            // enabled state until WPF's next requery.
            CommandManager.InvalidateRequerySuggested();
        }

        static LockableExpander()
        {
            // Prevent Expander from being expanded if it is locked. Decorate each "IsExpandedProperty" change with a
            // CoerceValue to "UnsetValue" while the "IsLockedProperty" is "true".
            IsExpandedProperty.OverrideMetadata(typeof(LockableExpander), new FrameworkPropertyMetadata(null, CoerceIsExpanded));

            // Override routed command handlers of the base expander (and vice versa) to simulate polymorphish styling behaviour.
            CommandManager.RegisterClassCommandBinding(typeof(Expander), new CommandBinding(ToggleExpandedCommand, OnToggleExpanded));
            // The Expander binding has no CanExecute handler, so the command counts as always
            // available on a plain Expander. LockableExpander gets its own binding, whose
            // CanExecute handler checks IsLocked and marks the query handled.
            CommandManager.RegisterClassCommandBinding(typeof(LockableExpander), new CommandBinding(ToggleExpandedCommand, OnToggleExpanded, OnCanToggleExpanded));
        }

        private static object CoerceIsExpanded(DependencyObject d, object baseValue)
        {
            // Returning UnsetValue from a coerce callback makes WPF keep the current value, so
            // both expanding and collapsing are blocked while locked. Example: locked and
            // collapsed, then IsExpanded is set to true → it stays false.
            return (bool)d.GetValue(IsLockedProperty) ? DependencyProperty.UnsetValue : baseValue;
        }

        private static void OnCanToggleExpanded(object sender, CanExecuteRoutedEventArgs e)
        {
            Expander expander = (Expander)e.Source;
            e.CanExecute = !(bool)expander.GetValue(IsLockedProperty);
            e.Handled = true;
        }

        private static void OnToggleExpanded(object sender, ExecutedRoutedEventArgs e)
        {
            Expander expander = (Expander)e.Source;
            // Flips the current state; on a locked LockableExpander the IsExpanded coercion still
            // rejects the change.
            expander.IsExpanded = !expander.IsExpanded;
            e.Handled = true;
        }
    }
}
