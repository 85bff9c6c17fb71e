/*
 * Gives the window a control template built in code. A Border bound to Background and Padding
 * holds a DockPanel, with the Footer presenter docked to the bottom and the content presenter
 * filling the rest inside an AdornerDecorator. The constructor sets the dialog behaviour and
 * assigns that template. The ModalOperation property wraps the attached property of the same name,
 * so callers can cover the dialog while work runs.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace Eltador.Gui
{
    /// <summary>
    /// A small modal dialog: sized to its content, not resizable, not shown in the taskbar. Its
    /// <see cref="Footer"/> (typically the buttons) shows below the content.
    /// </summary>
    public class DialogWindow : InteropWindow
    {
        public static readonly DependencyProperty FooterProperty = DependencyProperty.Register(
            nameof(Footer), typeof(object), typeof(DialogWindow), new PropertyMetadata(null));

        public DialogWindow()
        {
            SizeToContent = SizeToContent.WidthAndHeight;
            ResizeMode = ResizeMode.NoResize;
            ShowInTaskbar = false;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            // Set as a local value, which takes precedence over a Template setter in a style.
            Template = CreateTemplate();
        }

        public object Footer
        {
            get => GetValue(FooterProperty);
            set => SetValue(FooterProperty, value);
        }

        /// <summary>
        /// The operation that covers the dialog while it runs; null when none.
        /// </summary>
        public ModalOperation ModalOperation
        {
            // Reads and writes the attached ModalOperation value stored on this window.
            get => ModalOperation.GetModalOperation(this);
            set => ModalOperation.SetModalOperation(this, value);
        }

        private static ControlTemplate CreateTemplate()
        {
            var footer = new FrameworkElementFactory(typeof(ContentPresenter));
            // The footer is added first and docked to the bottom, because DockPanel gives the
            // space left over to its last child by default.
            footer.SetValue(DockPanel.DockProperty, Dock.Bottom);
            footer.SetValue(MarginProperty, new Thickness(8));
            // Follows Footer through a template binding; a null footer shows nothing.
            footer.SetValue(ContentPresenter.ContentProperty, new TemplateBindingExtension(FooterProperty));

            // With no binding of its own, the presenter picks up the window's Content, since the
            // templated parent is a ContentControl.
            var content = new FrameworkElementFactory(typeof(ContentPresenter));
            // Gives the content an adorner layer, which overlays such as validation error
            // templates need in order to appear.
            var adornerDecorator = new FrameworkElementFactory(typeof(AdornerDecorator));
            adornerDecorator.AppendChild(content);

            var dockPanel = new FrameworkElementFactory(typeof(DockPanel));
            dockPanel.AppendChild(footer);
            // Appended last so the content fills everything above the footer.
            dockPanel.AppendChild(adornerDecorator);

            var border = new FrameworkElementFactory(typeof(Border));
            // Background and Padding set on the window reach the border through template bindings.
            border.SetValue(Border.BackgroundProperty, new TemplateBindingExtension(BackgroundProperty));
            border.SetValue(Border.PaddingProperty, new TemplateBindingExtension(PaddingProperty));
            border.AppendChild(dockPanel);

            return new ControlTemplate(typeof(DialogWindow)) { VisualTree = border };
        }
    }
}
