/*
 * Window that shows a waiting message. Show(string) writes the message into MessageTextBox and
 * then displays the window non-modally.
 */
using System.Windows;
using System.Windows.Controls;

namespace Eltador.Gui.Feedback {
    /// <summary>
    /// Interaction logic for WaitingWindow.xaml
    /// </summary>
    public partial class WaitingWindow : Window {
        public WaitingWindow() {
            InitializeComponent();
        }

        public void Show(string message) {
            // The text is set before base.Show, so the window never appears showing the previous
            // message.
            MessageTextBox.Text = message;
            base.Show();
        }
    }
}
