namespace Eltador.Gui.SceneManagement
{
    using System.Windows;

    /// <summary>
    /// Interaction logic for LinkSettingDialog.xaml
    /// </summary>
    public partial class LinkSettingDialog : InteropWindow
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="LinkSettingDialog"/> class.
        /// </summary>
        public LinkSettingDialog()
        {
            // Loads the XAML, which wires the OK button to OkButton_Clicked.
            this.InitializeComponent();
        }

        /// <summary>
        /// OK button handler.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">Event arguments.</param>
        private void OkButton_Clicked(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes the window when it was opened with ShowDialog, and
            // ShowDialog then returns true; it throws if the window was shown modelessly.
            this.DialogResult = true;
        }
    }
}
