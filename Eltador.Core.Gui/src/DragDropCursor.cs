using System.Windows;
using System.Windows.Controls;

namespace Eltador.Core.Gui
{
    /// <summary>
    /// An attached property that allows to declaratively define content for a drag-drop adorner.
    /// </summary>
    public static class DragDropCursor
    {
        /// <summary>
        /// Get the snackbar content.
        /// </summary>
        public static object GetSnackbarContent(DependencyObject obj)
        {
            // Nothing in this class reads these values. Whatever builds the drag adorner decides
            // how content and template combine.
            return obj.GetValue(SnackbarContentProperty);
        }

        /// <summary>
        /// Set the snackbar content.
        /// </summary>
        public static void SetSnackbarContent(DependencyObject obj, object value)
        {
            obj.SetValue(SnackbarContentProperty, value);
        }

        /// <summary>
        /// Identifies the attached snackbar content
        /// </summary>
        public static readonly DependencyProperty SnackbarContentProperty =
            DependencyProperty.RegisterAttached("SnackbarContent", typeof(object), typeof(DragDropCursor), new PropertyMetadata(null));

        /// <summary>
        /// Get the snackbar template.
        /// </summary>
        public static DataTemplate GetSnackbarContentTemplate(DependencyObject obj)
        {
            // A null template is returned as null; the cast does not throw for it.
            return (DataTemplate)obj.GetValue(SnackbarContentTemplateProperty);
        }

        /// <summary>
        /// Set the snackbar content template. In most cases it will be just a TextBlock.
        /// This property can replace snackbar content property if dynamic bindings are needed.
        /// </summary>
        public static void SetSnackbarContentTemplate(DependencyObject obj, DataTemplate value)
        {
            // Set the template when the hint content needs bindings evaluated against its own data
            // context.
            obj.SetValue(SnackbarContentTemplateProperty, value);
        }

        /// <summary>
        /// Identifies the attached snackbar content template
        /// </summary>
        public static readonly DependencyProperty SnackbarContentTemplateProperty =
            DependencyProperty.RegisterAttached("SnackbarContentTemplate", typeof(DataTemplate), typeof(DragDropCursor), new PropertyMetadata(null));
    }
}
