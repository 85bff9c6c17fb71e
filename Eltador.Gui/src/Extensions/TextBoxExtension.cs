/*
 * Attached boolean that makes pressing Enter push a TextBox's Text binding to its source. Turning
 * it on hooks the KeyDown and KeyUp handlers, and turning it off removes them.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace Eltador.Gui.Extensions {
    public static class TextBoxExtension {
        public static readonly DependencyProperty UpdateBindingSourceOnEnterProperty = DependencyProperty.RegisterAttached(
            "UpdateBindingSourceOnEnter", typeof(bool), typeof(TextBoxExtension), new FrameworkPropertyMetadata(false, UpdateBindingSourceOnEnterChanged));

        public static bool GetUpdateBindingSourceOnEnter(DependencyObject target) {
            return (bool) target.GetValue(UpdateBindingSourceOnEnterProperty);
        }

        public static void SetUpdateBindingSourceOnEnter(DependencyObject target, bool value) {
            target.SetValue(UpdateBindingSourceOnEnterProperty, value);
        }

        private static void UpdateBindingSourceOnEnterChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args) {
            // Targets that are not a TextBox are ignored silently.
            if (!(sender is TextBox textbox)) return;

            // The callback fires only on an actual value change, so repeated true settings do not
            // attach the handlers twice.
            if ((bool) args.NewValue) {
                textbox.KeyDown += TextBox_OnKeyDownUpdateBindingSource;
                textbox.KeyUp += TextBox_OnKeyUpUpdateBindingSource;
            } else {
                textbox.KeyDown -= TextBox_OnKeyDownUpdateBindingSource;
                textbox.KeyUp -= TextBox_OnKeyUpUpdateBindingSource;
            }
        }

        static void TextBox_OnKeyDownUpdateBindingSource(object sender, KeyEventArgs e) {
            // Key.Return is the same enum value as Key.Enter. Marking it handled on key down keeps
            // later handlers along the bubbling route from acting on it.
            if (e.Key == Key.Return) {
                e.Handled = true;
            }
        }

        static void TextBox_OnKeyUpUpdateBindingSource(object sender, KeyEventArgs e) {
            // The source update happens on key up. The null-conditional skips a TextBox whose Text
            // has no binding.
            if (e.Key == Key.Return) {
                var bindingExpression = BindingOperations.GetBindingExpression((TextBox) sender, TextBox.TextProperty);
                bindingExpression?.UpdateSource();
            }
        }
    }
}
