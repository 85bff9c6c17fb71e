using System;
using System.Windows;

namespace Eltador.Gui.Feedback
{
    /// <summary>
    /// The feedback form over a <see cref="FeedbackViewModel"/> (its DataContext): sends the report with a
    /// waiting window shown, tells the user the outcome and closes after a successful send.
    /// </summary>
    public partial class FeedbackWindow : InteropWindow
    {
        public FeedbackWindow()
        {
            InitializeComponent();
        }

        private async void SendButton_OnClick(object sender, RoutedEventArgs e)
        {
            var viewModel = (FeedbackViewModel)DataContext;
            var waitingWindow = new WaitingWindow { Owner = this, WindowStartupLocation = WindowStartupLocation.CenterOwner };
            SendButton.IsEnabled = false;
            waitingWindow.Show(Localization.Feedback.Feedback_Sending_Text);
            try
            {
                await viewModel.SendFeedbackAsync();
                waitingWindow.Close();
                MessageBox.Show(this, Localization.Feedback.Feedback_Succeded_Text, Localization.Feedback.Feedback_Succeded_Header);
                Close();
            }
            catch (Exception)
            {
                waitingWindow.Close();
                SendButton.IsEnabled = true;
                MessageBox.Show(this, Localization.Feedback.Feedback_SendError_Body, Localization.Feedback.Feedback_SendError_Title,
                    MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
    }
}
