/*
 * A modal WPF window that collects a view name through the ViewName dependency property. The OK
 * command sets DialogResult to true and closes the window. Once the content renders, the text box
 * takes focus with its text selected, so typing replaces it.
 */
using System.Windows;
using System.Windows.Input;

namespace App
{
    public partial class ViewNameDialog : Window
    {
        public ViewNameDialog()
        {
            InitializeComponent();
            OkCommand = new RelayCommand(() =>
            {
                // WPF allows setting DialogResult only on a window opened with ShowDialog.
                DialogResult = true;
                Close();
            }, true);
        }

        /// <summary>
        /// The property is registered with a null default, so ViewName stays null until it is bound
        /// or set.
        /// </summary>
        public static readonly DependencyProperty ViewNameProperty = DependencyProperty.Register(EmbeddedStrings.GetString(3167), typeof(string), typeof(ViewNameDialog), new PropertyMetadata(null));

        public string ViewName
        {
            get => (string) GetValue(ViewNameProperty);
            set => SetValue(ViewNameProperty, value);
        }

        public ICommand OkCommand { get; }

        private void ViewNameWindow_OnContentRendered(object sender, System.EventArgs e)
        {
            bool result = ViewNameTextBox.Focus();
            ViewNameTextBox.SelectAll();
        }
    }
}
