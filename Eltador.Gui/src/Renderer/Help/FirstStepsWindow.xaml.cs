using System.Windows;

namespace Eltador.Gui.Renderer.Help
{
    /// <summary>
    /// The first steps shown after the start; the user can turn it off for later starts.
    /// </summary>
    public partial class FirstStepsWindow : InteropWindow
    {
        public FirstStepsWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The user asked not to see the window again.
        /// </summary>
        public bool DoNotShowAgain => DoNotShowAgainCheckBox.IsChecked == true;

        private void Close_OnClick(object sender, RoutedEventArgs e) => Close();
    }
}
