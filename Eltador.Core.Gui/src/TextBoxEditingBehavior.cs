/*
 * Attached behaviors for text boxes. With IsTransactional on, Return pushes pending Text to the
 * bound source, Escape reloads it from the source, and every edit runs validation without writing
 * the value. DisplayValidationErrors is a separate attached flag that defaults to true and has no
 * logic here.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;

namespace Eltador.Core.Gui;

public static class TextBoxEditingBehavior
{
    #region IsTransactional

    public static readonly DependencyProperty IsTransactionalProperty = DependencyProperty.RegisterAttached(
        "IsTransactional",
        typeof(bool),
        typeof(TextBoxEditingBehavior),
        new FrameworkPropertyMetadata(OnIsTransactionalChanged));

    public static bool GetIsTransactional(TextBoxBase obj)
    {
        return (bool)obj.GetValue(IsTransactionalProperty);
    }

    public static void SetIsTransactional(TextBoxBase obj, bool value)
    {
        obj.SetValue(IsTransactionalProperty, value);
    }

    /// <summary>
    /// The cast means only TextBoxBase targets are supported. Turning the flag on hooks the key and
    /// text handlers, and turning it off removes them.
    /// </summary>
    private static void OnIsTransactionalChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var textBoxBase = (TextBoxBase)d;

        if((bool)e.NewValue)
        {
            textBoxBase.PreviewKeyDown += OnPreviewKeyDown;
            textBoxBase.TextChanged += OnTextChanged;
        }
        else
        {
            textBoxBase.PreviewKeyDown -= OnPreviewKeyDown;
            textBoxBase.TextChanged -= OnTextChanged;
        }
    }

    private static void OnPreviewKeyDown(object sender, KeyEventArgs e)
    {
        var binding = GetTextBindingExpression(sender);
        // Acts only when the binding holds uncommitted text; on an unchanged box, Return and
        // Escape are left unhandled.
        if(binding?.IsDirty != true)
            return;

        switch(e.Key)
        {
            case Key.Return:
                binding.UpdateSource();
                e.Handled = true;
                break;

            // Escape discards the edit by reading the current source value back into the box.
            case Key.Escape:
                binding.UpdateTarget();
                e.Handled = true;
                break;
        }
    }

    /// <summary>
    /// Each edit runs the binding's validation rules without pushing the value, so errors can show
    /// while typing, before any commit.
    /// </summary>
    private static void OnTextChanged(object sender, TextChangedEventArgs e)
    {
        var binding = GetTextBindingExpression(sender);
        binding?.ValidateWithoutUpdate();
    }

    /// <summary>
    /// Looks up the binding on TextBox.TextProperty. Where none exists it returns null, and both
    /// handlers then do nothing.
    /// </summary>
    private static BindingExpression GetTextBindingExpression(object sender)
    {
        return BindingOperations.GetBindingExpression((DependencyObject)sender, TextBox.TextProperty);
    }

    #endregion

    public static readonly DependencyProperty DisplayValidationErrorsProperty = DependencyProperty.RegisterAttached(
        "DisplayValidationErrors",
        typeof(bool),
        typeof(TextBoxEditingBehavior),
        new PropertyMetadata(true));

    public static bool GetDisplayValidationErrors(DependencyObject obj)
    {
        return (bool)obj.GetValue(DisplayValidationErrorsProperty);
    }

    public static void SetDisplayValidationErrors(DependencyObject obj, bool value)
    {
        obj.SetValue(DisplayValidationErrorsProperty, value);
    }
}
