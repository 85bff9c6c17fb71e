/*
 * Bindable survey state: a message that switches between localized welcome and completion help
 * texts, and an answered flag. Both notify listeners through SetProperty.
 */
using Localization = Eltador.Localization;

namespace Eltador.Gui.Feedback {
    internal class SurveyViewModel : ObservableObject {
        private bool _surveyAnswered;
        /// <summary>
        /// Starts as an empty string rather than null, so bound text shows nothing until one of the
        /// Set...Message methods is called.
        /// </summary>
        private string _currentSurveyMessage = string.Empty;

        public void SetPreSurveyMessage() {
            CurrentSurveyMessage = Localization.Feedback.Feedback_Survey_Welcome_HelpText;
        }

        public void SetPostSurveyMessage() {
            CurrentSurveyMessage = Localization.Feedback.Feedback_Complete_HelpText;
        }

        public string CurrentSurveyMessage {
            get => _currentSurveyMessage;
            set => SetProperty(ref _currentSurveyMessage, value);
        }

        public bool SurveyAnswered {
            get => _surveyAnswered;
            set => SetProperty(ref _surveyAnswered, value);
        }
    }
}
