/*
 * Code-behind for a confirmation dialog whose two click handlers close it through DialogResult, so
 * ShowDialog returns true for confirm and false for cancel, plus a bindable ConfirmButtonContent
 * value that defaults to null.
 */
using System.Windows;

namespace Eltador.Gui.Uploads
{
    /// <summary>
    /// Interaction logic for ConfirmationDialog.xaml
    /// </summary>
    public partial class ConfirmationDialog
    {
        public static readonly new DependencyProperty ConfirmButtonContentProperty =
                DependencyProperty.Register("ConfirmButtonContent", typeof(object), typeof(ConfirmationDialog), new PropertyMetadata(null));

        public new object ConfirmButtonContent
        {
            get => GetValue(ConfirmButtonContentProperty);
            set => SetValue(ConfirmButtonContentProperty, value);
        }

        public ConfirmationDialog()
        {
            this.InitializeComponent();
        }

        private void Confirm_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult on a window opened with ShowDialog closes it and becomes the
            // value ShowDialog returns.
            this.DialogResult = true;
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }
    }
}
