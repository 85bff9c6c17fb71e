using System;
using Eltador.Gui.WindowManagement;

namespace Eltador.Gui.Feedback
{
    /// <summary>
    /// Shows the feedback window modally after the renderer failed. The view model is built only when the window
    /// is asked for, so nothing of the feedback client exists until the user is offered to report. It derives from
    /// no window type: the error handlers that hold it run where no window may be built.
    /// </summary>
    public class CriticalFeedbackWindowFactory
    {
        private readonly Func<FeedbackViewModel> _viewModelFactory;

        public CriticalFeedbackWindowFactory(Func<FeedbackViewModel> viewModelFactory)
        {
            _viewModelFactory = viewModelFactory;
        }

        /// <summary>
        /// The thread the window is shown on.
        /// </summary>
        public IEltadorUiDispatcher EltadorDispatcher { get; set; }

        /// <summary>
        /// The owner of the window; null or a <see cref="NullWindowRecord"/> for none.
        /// </summary>
        public IWindowRecord WindowRecord { get; set; }

        /// <summary>
        /// Builds the view model for a critical report: default texts, then the given ones where not empty.
        /// </summary>
        public FeedbackViewModel CreateCriticalViewModel(string subject = "", string message = "", string infoText = "")
        {
            var viewModel = _viewModelFactory();
            viewModel.InitializeWithDefaultTexts();
            viewModel.Subject = string.IsNullOrEmpty(subject) ? Localization.Feedback.ErrorReport_Defaults_Title : subject;
            viewModel.Message = string.IsNullOrEmpty(message) ? Localization.Feedback.ErrorReport_Defaults_Body : message;
            viewModel.InfoText = infoText;
            return viewModel;
        }

        /// <summary>
        /// Returns once the window has been closed.
        /// </summary>
        public void ShowCriticalDialog(string subject = "", string message = "", string infoText = "")
        {
            EltadorDispatcher.Invoke(() => ShowWindow(CreateCriticalViewModel(subject, message, infoText)));
        }

        private void ShowWindow(FeedbackViewModel viewModel)
        {
            var window = new FeedbackWindow { DataContext = viewModel };
            if (WindowRecord != null)
            {
                window.SetOwnerByWindowRecord(WindowRecord);
            }
            window.ShowDialog();
        }
    }
}
