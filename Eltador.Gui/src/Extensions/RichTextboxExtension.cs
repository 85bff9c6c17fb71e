/*
 * Attached properties that let a RichTextBox's document be bound. Text is converted by
 * HyperLinkTextFormatter into a formatted FlowDocument, while Document is assigned as given. Both
 * change handlers replace the box's document, so whichever property changed last decides what is
 * shown.
 */
using System.Windows;
using System.Windows.Documents;
using System.Windows.Controls;
namespace Eltador.Gui.Extensions {
    public static class RichTextboxExtension {
        /// <summary>
        /// The default is an empty string. Change callbacks run only when the value differs, so the
        /// default alone never builds a document.
        /// </summary>
        public static readonly DependencyProperty TextProperty = DependencyProperty.RegisterAttached(
            "Text",
            typeof(string),
            typeof(RichTextboxExtension),
            new FrameworkPropertyMetadata(string.Empty, (OnTextChanged)));

        public static readonly DependencyProperty DocumentProperty = DependencyProperty.RegisterAttached(
            "Document",
            typeof(FlowDocument),
            typeof(RichTextboxExtension),
            new FrameworkPropertyMetadata(null,OnDocumentChanged));

        public static string GetText(DependencyObject d) {
            return (string) d.GetValue(TextProperty);
        }

        public static void SetText(DependencyObject d, string value) {
            d.SetValue(TextProperty, value);
        }

        public static FlowDocument GetDocument(DependencyObject d)
        {
            return (FlowDocument)d.GetValue(DocumentProperty);
        }

        public static void SetDocument(DependencyObject d, FlowDocument value)
        {
            d.SetValue(DocumentProperty, value);
        }

        static void OnTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
            // The cast requires a RichTextBox target, so attaching this to any other element
            // throws InvalidCastException.
            RichTextBox richTextBox = (RichTextBox) d;
            // A null new value leaves the existing document in place rather than clearing it.
            if (e.NewValue != null) {
                richTextBox.Document = HyperLinkTextFormatter.ConvertTextToFormattedDocument(e.NewValue.ToString());
            }
        }

        static public void OnDocumentChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            RichTextBox richTextBox = (RichTextBox)d;
            // Same rules as OnTextChanged: a null value is ignored and the target must be a
            // RichTextBox.
            if (e.NewValue != null) {
                richTextBox.Document = (FlowDocument)e.NewValue;
            }
        }
    }
}
